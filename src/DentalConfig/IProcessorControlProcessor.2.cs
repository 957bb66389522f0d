namespace DentalConfig
{
    /// <summary>Defines the interface for a class Loading a processor control</summary>
    /// <remarks>
    /// The control loader will try all the instances of this interface to determine what process
    /// could be used in this control.
    /// The first process instance which does not return null will be used as the context for the control.
    /// The context of the control is usually the data source of that control and in case of the processor control, it would be the process.
    /// </remarks>
    public interface IProcessorControlProcessor
    {
            /// <summary>Should return the still running processor instance</summary>
            /// <returns>Processor instance or null</returns>
            object GetProcessor();
    }
}
