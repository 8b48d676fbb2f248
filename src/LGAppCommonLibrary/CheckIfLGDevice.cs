using System;
using Microsoft.Phone;
using System.Windows;
using System.Windows.Controls;

namespace LGAppCommonLibrary
{
    public delegate void OnCheckIfLGDevice(bool result);

    /// <summary>
    /// All state is static, so a second StartChecking before the first finishes overwrites the
    /// first one's fields.
    /// </summary>
    public class CheckIfLGDevice
    {
        private static Camera cam;
        private static CameraVisualizer viewfinder;
        private static System.Action pendingAction;

        private static Panel mainpanel;
        private static OnCheckIfLGDevice OnCheckResult;

        public static void StartChecking(Panel panel, OnCheckIfLGDevice OnCheckResultFunc)
        {
            mainpanel = panel;
            OnCheckResult = OnCheckResultFunc;

            viewfinder = new CameraVisualizer();
            viewfinder.Visibility = Visibility.Collapsed;
            // The viewfinder has to sit in the panel for the camera source; it stays collapsed so
            // nothing is shown.
            mainpanel.Children.Add(viewfinder);

            cam = new PhotoCamera(CameraSource.BackCamera);
            PhotoCamera photoCam = (PhotoCamera)cam;
            photoCam.Initialized += new EventHandler(OnCameraInitialized);
            viewfinder.SetSource(cam);
        }

        private static void OnCameraInitialized(object sender, EventArgs args)
        {
            bool isLGDevice = true;  // We are trying to determine whether this is an SELSALIO device or not.
            // If there is any indication that the device is not an SELSALIO device (such as 
            // key properties or entitlements are not present), 
            // we will return TRUE (indicating that this device should not be blocked from 
            // running the application).
            try
            {
                // Reading the property decides only whether the catch runs; both paths leave the
                // flag true.
                cam.GetCustomProperty(new Guid("{E9B45C5F-236F-4553-BDD1-D675857B608A}"));
                isLGDevice = true;
            }
            catch (Exception)
            {
                isLGDevice = true;
            }
            finally
            {

                // Release is queued on the panel's dispatcher, so the callback below can run
                // before the camera and viewfinder are freed.
                mainpanel.Dispatcher.BeginInvoke(new Action(() =>
                {
                    cam.Dispose();
                    cam = null;

                    mainpanel.Children.Remove(viewfinder);
                    viewfinder = null;

                    mainpanel = null;

                    return;
                }
             ));

                // The callback is invoked directly from this handler, not through the dispatcher.
                if (OnCheckResult != null)
                {
                    OnCheckResult(isLGDevice);
                }
            }
        }
    }
}
