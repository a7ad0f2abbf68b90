/*
 * Stores a company id, a queue name and a window position.
 */
using Models.Settings;

namespace NewSettings
{
    public class QueueWindowData 
    {
        /// <summary>
        /// The field starts as a new WindowPosition, so the getter returns a non-null value until
        /// null is assigned.
        /// </summary>
        private WindowPosition _windowPosition = new WindowPosition();

        public int company { get; set; }
        public string queuename { get; set; }
        public WindowPosition WindowPosition
        {
            get => _windowPosition;
            set
            {
                if (_windowPosition != value)
                {
                    _windowPosition = value;
                }
            }
        }
    }
}
