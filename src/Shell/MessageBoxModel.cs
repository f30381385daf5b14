/*
 * A screen model that shows a text message under a title and can close itself. The one-argument
 * constructor titles it "Message", and setting Message raises a change notice so that a bound view
 * updates.
 */
using System.Windows;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Shell
{
    public class MessageBoxModel : ProfilerScreen
    {
        
        private string message;

        
        public MessageBoxModel(string message)
        {
            DisplayName = "Message";
            Message = message;
        }

        public MessageBoxModel(string displayName, string message)
        {
            DisplayName = displayName;
            Message = message;
        }
        

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                NotifyOfPropertyChange(()=>Message);
            }
        }

        /// <summary>
        /// Closes through Caliburn.Micro's TryClose, which passes the request to the screen's
        /// parent or view.
        /// </summary>
        public void Close()
        {
            TryClose();
        }
    }
}
