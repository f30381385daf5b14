/*
 * Turns a session id into "Jump to" link text. It finds the id in the session list resolved from
 * the IoC container and passes the session's display name through the current profile's Translate;
 * an unknown id gives an empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using HibernatingRhinos.Profiler.BackEnd.Profiles;

namespace HibernatingRhinos.Profiler.Client.Converters
{
    public class SessionIdToSessionNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed Guid; null or any other type makes this cast throw.
            var sessionId = (Guid)value;

            var session = Caliburn.Micro.IoC.Get<Sessions.SessionListModel>().Items.FirstOrDefault(x => x.Id == sessionId);

            if (session == null)
                return string.Empty;
            else
                return string.Format("Jump to {0}", BackEnd.Profiles.Profile.Current.Translate(session.DisplayName, true));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
