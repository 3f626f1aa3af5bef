using Acr.UserDialogs;
using BRIDALIA.Loggers;
using System;
using System.Drawing;

namespace PrineVio.NFC.Droid.App.Helpers
{
    /// <summary>
    /// Class to render toast alerts for User and Suppliers to take actions 
    /// </summary>
    public class DialogHelpers
    {
        public DialogHelpers()
        {
        }

        /// <summary>
        /// ToastAlert method with frequent usage. 3-line method for calling this method.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        /// <param name="duration"></param>
        public static void ShowToast(MessageType type, string message, int duration)
        {
            // Any failure while building or showing the toast is only logged, so callers never see
            // an exception from here.
            try
            {
                //Create Toast configuration by providing message and duration in seconds
                var toastConfiguration = new ToastConfig(message);

                //Set the duration
                toastConfiguration.SetDuration(duration);

                //Set default text color as white
                toastConfiguration.SetMessageTextColor(Color.White);

                //Check what the message type is
                switch (type)
                {
                    //Prepare an informative message with black background
                    case MessageType.Info:
                        toastConfiguration.SetBackgroundColor(Color.Black);
                        break;

                    //Prepare an error message with red background
                    case MessageType.Error:
                        toastConfiguration.SetBackgroundColor(Color.Red);
                        break;

                    //Prepare a warning message with dark(orange) background
                    case MessageType.Warning:
                        toastConfiguration.SetBackgroundColor(Color.DarkOrange);
                        break;

                    //Prepare a success message with forest-green background
                    case MessageType.Success:
                        toastConfiguration.SetBackgroundColor(Color.ForestGreen);
                        break;

                    //Prepare an exception message with red background and yellow text
                    case MessageType.Exception:
                        toastConfiguration.SetBackgroundColor(Color.Red);
                        toastConfiguration.SetMessageTextColor(Color.Yellow);
                        break;

                    //Prepare an informative message with black background
                    default:
                        toastConfiguration.SetBackgroundColor(Color.Black);
                        break;
                }

                //Display the Toast
                UserDialogs.Instance.Toast(toastConfiguration);
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("Generation of Toast Message Failed!", ex);
            }
        }
    }
}
