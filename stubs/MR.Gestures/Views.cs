// Stands in for MR.Gestures' Label, StackLayout and Image: Forms views with Tapped and
// LongPressing events. On a phone the touch handlers raise them; here the host does, through
// RaiseTapped() / RaiseLongPressing().
using System;

namespace MR.Gestures
{
    /// <summary>
    /// The event arguments carry no data in this stub, unlike MR.Gestures, whose tap arguments
    /// describe the touches.
    /// </summary>
    public class TapEventArgs : EventArgs
    {
    }

    public class LongPressEventArgs : TapEventArgs
    {
    }

    public interface IGestureAwareControl
    {
        event EventHandler<TapEventArgs> Tapped;
        event EventHandler<LongPressEventArgs> LongPressing;
        void RaiseTapped();
        void RaiseLongPressing();
    }

    public class Label : Xamarin.Forms.Label, IGestureAwareControl
    {
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseTapped() => Tapped?.Invoke(this, new TapEventArgs());
        public void RaiseLongPressing() => LongPressing?.Invoke(this, new LongPressEventArgs());
    }

    public class StackLayout : Xamarin.Forms.StackLayout, IGestureAwareControl
    {
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseTapped() => Tapped?.Invoke(this, new TapEventArgs());
        public void RaiseLongPressing() => LongPressing?.Invoke(this, new LongPressEventArgs());
    }

    public class Image : Xamarin.Forms.Image, IGestureAwareControl
    {
        public event EventHandler<TapEventArgs> Tapped;
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseTapped() => Tapped?.Invoke(this, new TapEventArgs());
        public void RaiseLongPressing() => LongPressing?.Invoke(this, new LongPressEventArgs());
    }
}
