/*
 * The contract Dialog uses to pick and run a handler.
 */
namespace DalviNor.Dialogs
{
    public interface IDialogMessageHandler
    {
        void Execute(object message);

        bool Match(DialogMessage message);
    }
}
