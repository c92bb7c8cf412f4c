/*
 * A rule checks one value and carries the message to show when the check fails. IValidity exposes
 * a settable flag.
 */
namespace ralnelia.Validations
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }

    public interface IValidity
    {
        bool IsValid { get; set; }
    }

}
