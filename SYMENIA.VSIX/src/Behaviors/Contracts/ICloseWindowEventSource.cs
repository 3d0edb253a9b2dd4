/*
 * Contract for objects that ask their hosting window to close by raising CloseWindow with event
 * arguments.
 */
namespace SYMENIA.VSIX.Behaviors.Contracts
{
    public delegate void CloseWindowEventSourceEventHandler(object sender, CloseWindowEventSourceEventArgs args);

    public interface ICloseWindowEventSource
    {
        event CloseWindowEventSourceEventHandler CloseWindow;
    }
}
