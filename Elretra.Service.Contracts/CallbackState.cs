namespace Elretra.Service.Contracts
{
    /// <summary>
    /// How much a client wants to hear through its callback channel. The levels are ordered:
    /// Control is above MonitorControl, which is above Monitor; the other names are the same
    /// levels under the words each caller uses.
    /// </summary>
    public enum CallbackState
    {
        /// <summary> No callbacks. </summary>
        Off = 0,
        Unregister = Off,
        Inactive = Off,

        /// <summary> Monitor events. </summary>
        Monitor = 1,
        On = Monitor,
        Register = Monitor,
        Active = Monitor,

        /// <summary> Monitor events, and the controller's events too. </summary>
        MonitorControl = 2,

        /// <summary> Everything, including the prompts sent to the controller. </summary>
        Control = 3
    }
}
