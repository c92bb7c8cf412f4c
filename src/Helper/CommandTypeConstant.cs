/*
 * Holds the string keys for challenge commands, so callers compare against one shared spelling.
 */
namespace ralnelia.Helper
{
    public static class CommandTypeConstant
    {
        public const string ADDCHALLENGE = "AddChallenge";
        public const string ACCEPTCHALLENGE = "AcceptChallenge";
        public const string JOINMASTERCHALLENGE = "JoinMasterChallenge";
    }
}
