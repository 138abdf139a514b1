using MvvmHelpers;

namespace SelviMex.Models
{
    /// <summary>
    /// One push-topic switch; Title is the topic name, IsToggled follows the switch.
    /// </summary>
    public class NotificationConfigItem : ObservableObject
    {
        public string Title { get; set; }

        bool isToggled;
        public bool IsToggled
        {
            get => isToggled;
            set => SetProperty(ref isToggled, value);
        }
    }
}
