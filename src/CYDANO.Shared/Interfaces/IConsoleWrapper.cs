namespace CYDANO.Shared.Interfaces
{
    /// <summary>
    /// A component that runs a console program with the given arguments
    /// </summary>
    public interface IConsoleWrapper : IAsync
    {
        string ArgumentsString { get; set; }

        void RunAsync(string argumentsStr);
    }
}
