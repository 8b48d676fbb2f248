// Stand-in for the phone's camera (Microsoft.Phone: Camera, PhotoCamera, CameraSource, CameraVisualizer):
// a plain device whose custom properties are a setting, opened once a viewfinder shows it.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace Microsoft.Phone
{
    public enum CameraSource
    {
        BackCamera
    }

    public abstract class Camera : IDisposable
    {
        /// <summary>The setting: the custom properties this device's camera has (empty: none).</summary>
        public static readonly Dictionary<Guid, object> CustomProperties = new Dictionary<Guid, object>();

        /// <summary>The camera made last, so a caller can see what became of it.</summary>
        public static Camera Last { get; private set; }

        /// <summary>Outcome of the last GetCustomProperty: null before any, then whether the property was there.</summary>
        public bool? PropertyFound { get; private set; }

        public bool Disposed { get; private set; }

        protected Camera()
        {
            Last = this;
        }

        /// <summary>The property's value; throws when the device does not have it.</summary>
        public object GetCustomProperty(Guid property)
        {
            object value;
            PropertyFound = CustomProperties.TryGetValue(property, out value);
            if (PropertyFound == false)
            {
                throw new ArgumentException("no such camera property: " + property);
            }
            return value;
        }

        public void Dispose()
        {
            Disposed = true;
        }

        internal abstract void Open();
    }

    public sealed class PhotoCamera : Camera
    {
        /// <summary>Raised once the camera is open, from the camera's own thread.</summary>
        public event EventHandler Initialized;

        public PhotoCamera(CameraSource source)
        {
        }

        internal override void Open()
        {
            Thread device = new Thread(() =>
            {
                EventHandler handler = Initialized;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
            device.IsBackground = true;
            device.Start();
        }
    }

    /// <summary>The viewfinder element; as on the phone, the camera opens once it is the viewfinder's source.</summary>
    public class CameraVisualizer : UIElement
    {
        public void SetSource(Camera camera)
        {
            camera.Open();
        }
    }
}
