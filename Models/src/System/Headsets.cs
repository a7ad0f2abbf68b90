using System;

namespace Models.Services.Headsets
{
    public enum HeadsetEnum
    {
        None,
        Plantronics
    }

    /// <summary>A headset the softphone drives: its call light follows the calls, its talk button answers or hangs up.</summary>
    public interface IHeadset
    {
        event Action<object, EventArgs> TalkButtonClick;
        void Connect();
        void Disconnect();
        void OnCall();
        void OnEndCall();
    }
}

// Stand-in for a headset device: the real one is driven through its maker's software on the user's
// machine, which cannot be had here. It accepts what the softphone tells it; no button is ever pressed.
namespace Models.Services.Headsets
{
    public class PlantronicsHeadset : IHeadset
    {
        public event Action<object, EventArgs> TalkButtonClick;

        public void Connect() { }

        public void Disconnect() { }

        public void OnCall() { }

        public void OnEndCall() { }
    }
}
