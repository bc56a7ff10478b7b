/*
 * Wraps a single view and scales it with a two-finger pinch, anchored where the pinch starts.
 */
using System;
using Xamarin.Forms;

namespace testShell.Coment
{
    /// <summary>
    /// 双指缩放图片
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        public PinchToZoomContainer()
        {
            PinchGestureRecognizer pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;
            // Each Running update multiplies Scale, floored at 1: 1.2 then 0.5 gives 1, not 0.6.
            if (e.Status == GestureStatus.Started)
            {
                // ScaleOrigin is proportional (0 to 1), the same units as AnchorX and AnchorY.
                Content.AnchorX = e.ScaleOrigin.X;
                Content.AnchorY = e.ScaleOrigin.Y;
            }
            else if (e.Status == GestureStatus.Running)
            {
                // e.Scale 是相对上次更新的比例
                Content.Scale = Math.Max(1, Content.Scale * e.Scale);
            }
        }
    }
}
