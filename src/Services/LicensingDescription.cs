/*
 * Locates licensing inputs. The public key is read from the assembly that defines
 * LicenseValidator, under a resource name built from BuildInfo's namespace. For the license file,
 * a custom path wins and must exist. Otherwise a license.xml next to the application is used, and
 * failing that the one in the settings directory.
 */
using System;
using System.IO;
using System.Reflection;
using Rhino.Licensing;

namespace HibernatingRhinos.Profiler.Client.Services
{
	public class LicensingDescription
	{
       public static string PublicKey
       {
           get
           {
               var assembly = typeof(LicenseValidator).Assembly;
               string keyXmlResource = typeof(BuildInfo).Namespace + ".Key.public";
               // A missing resource yields a null stream, which the StreamReader constructor
               // rejects with an exception.
               using (var keyStream = assembly.GetManifestResourceStream(keyXmlResource))
               using (var sr = new StreamReader(keyStream))
               {
                   return sr.ReadToEnd();
               }
           }
       }

       public static string DefaultLicenseFile
       {
           get { return Path.Combine(Settings.UserPreferencesHolder.SettingsDirectory, "license.xml"); }
       }

       public static string GetLocalLicenseFile()
       {
           if (!string.IsNullOrWhiteSpace(CustomLicensePath))
           {
               if (!File.Exists(CustomLicensePath))
                   throw new InvalidOperationException("Can find a license in " + CustomLicensePath);
               return CustomLicensePath;
           }
           var localLicensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.xml");
           if (File.Exists(localLicensePath) == false)
               return DefaultLicenseFile;
           return localLicensePath;
       }

		public static string CustomLicensePath { get; set; }
	}
}
