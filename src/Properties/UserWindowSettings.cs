/*
 * A window's position, size and state as kept in Settings. Load reads the saved JSON; when it is
 * empty or unreadable the window gets the given size, no saved position and the normal state.
 * The minimum size always comes from the caller.
 */
using System.Windows;
using Newtonsoft.Json;

namespace HibernatingRhinos.Profiler.Client.Properties
{
	public class UserWindowSettings
	{
		public double? Top { get; set; }
		public double? Left { get; set; }
		public double Height { get; set; }
		public double Width { get; set; }
		public WindowState WindowState { get; set; }

		[JsonIgnore]
		public double MinHeight { get; set; }
		[JsonIgnore]
		public double MinWidth { get; set; }

		public static UserWindowSettings Load(string json, double width, double height, double minWidth, double minHeight)
		{
			UserWindowSettings settings = null;
			try
			{
				settings = JsonConvert.DeserializeObject<UserWindowSettings>(json ?? "");
			}
			catch (JsonException)
			{
			}
			settings = settings ?? new UserWindowSettings { Width = width, Height = height };
			settings.MinWidth = minWidth;
			settings.MinHeight = minHeight;
			return settings;
		}
	}
}
