using System;
using System.Text.RegularExpressions;

namespace ralnelia.Validations
{
    /// <summary>
    /// Fails for null, empty or white space.
    /// </summary>
    public class IsNotNullOrEmptyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }
    }

    /// <summary>
    /// Passes for a name@domain.tld address.
    /// </summary>
    public class EmailRule<T> : IValidationRule<T>
    {
        private static readonly Regex _email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value is string text && _email.IsMatch(text.Trim());
        }
    }

    /// <summary>
    /// Passes for an absolute http:// or https:// address.
    /// </summary>
    public class UrlRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value is string text
                && Uri.TryCreate(text.Trim(), UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }

    /// <summary>
    /// Passes for digits, with an optional decimal part (an amount such as 4.99).
    /// </summary>
    public class NumberOnlyRule<T> : IValidationRule<T>
    {
        private static readonly Regex _number = new Regex(@"^\d+(\.\d+)?$");

        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value is string text && _number.IsMatch(text.Trim());
        }
    }

    /// <summary>
    /// Fails for text shorter than the minimum (and for no text).
    /// </summary>
    public class MinimumLengthRule<T> : IValidationRule<T>
    {
        private readonly int _minimumLength;

        public MinimumLengthRule(int minimumLength)
        {
            _minimumLength = minimumLength;
        }

        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value is string text && text.Length >= _minimumLength;
        }
    }

    /// <summary>
    /// Fails for text longer than the maximum; no text passes.
    /// </summary>
    public class MaximumLengthRule<T> : IValidationRule<T>
    {
        private readonly int _maximumLength;

        public MaximumLengthRule(int maximumLength)
        {
            _maximumLength = maximumLength;
        }

        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return !(value is string text) || text.Length <= _maximumLength;
        }
    }
}
