/*
 * Relays progress from a long task to subscribers through two events, one announcing the step
 * count with a message and one reporting each step, while Stop raises IsStop for the task to
 * check.
 */
namespace Revit2019.UI
{
    public class ProgressUiBase
    {
        public delegate void OnConfigProgressDelegate(int count, string message);
        public event OnConfigProgressDelegate OnConfigProgressEvent;
        public delegate void OnStepProgressDelegeate(string message);
        public event OnStepProgressDelegeate OnStepProgressEvent;
        private bool _stopped;
        public bool IsStop { get; set; }

        public void UiFireStartEvent(int count, string message)
        {
            // With no subscribers the event is null, so firing does nothing.
            if (OnConfigProgressEvent != null)
            {
                OnConfigProgressEvent(count, message);
            }
        }
        public void UiFireStepEvent(string message)
        {
            if (OnStepProgressEvent != null)
            {
                OnStepProgressEvent(message);
            }
        }


        public void Stop()
        {
            IsStop = true;
        }
    }
}
