namespace PCmover.Infrastructure
{
    /// <summary>
    /// The policy a transfer runs with: the policy, its file, or its text; the engine gets the text.
    /// </summary>
    public class PolicyInfo
    {
        public DefaultPolicy Policy { get; set; }
        public string PolicyPath { get; set; }
        public string PolicyString { get; set; }
    }
}
