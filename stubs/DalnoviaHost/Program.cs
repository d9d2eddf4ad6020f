// Stand-in for the phone itself, as a console: starts the Android head stand-in (Phone) with its
// preferences file and API roots, prints the screen, and reads fingers (commands) from stdin.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace DalnoviaHost
{
    static class Program
    {
        static int Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            Console.InputEncoding = Encoding.UTF8;
            var mainApiUrl = Setting("DALNOVIA_API_URL") ?? "http://127.0.0.1:5077/api/";
            var partnerApiUrl = Setting("DALNOVIA_PARTNER_URL") ?? "http://127.0.0.1:5077/partner/api/";
            var home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var preferences = Setting("DALNOVIA_PREFS") ?? Path.Combine(home, ".dalnovia", "preferences.json");

            using (var phone = new Phone(new FilePreferences(preferences), mainApiUrl, partnerApiUrl))
            {
                Console.WriteLine(phone.Screen());
                while (true)
                {
                    if (!Console.IsInputRedirected)
                        Console.Write("> ");
                    var line = Console.ReadLine();
                    if (line == null)
                        break;
                    line = line.Trim();
                    if (line == "")
                        continue;
                    if (line == "quit" || line == "exit")
                        break;
                    if (line == "help")
                    {
                        Console.WriteLine(Phone.Help);
                        continue;
                    }
                    try
                    {
                        phone.Do(line);
                    }
                    catch (Exception ex) when (IsCrash(phone, ex))
                    {
                        // The screen shows it.
                    }
                    catch (ArgumentException ex)
                    {
                        Console.WriteLine("? " + ex.Message);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("! " + ex.GetType().Name + ": " + ex.Message);
                    }
                    Console.WriteLine(phone.Screen());
                }
            }
            return 0;
        }

        static bool IsCrash(Phone phone, Exception ex)
        {
            var crashes = phone.Crashes;
            return crashes.Contains(ex) || ex is AggregateException all && all.InnerExceptions.All(crashes.Contains);
        }

        static string Setting(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }
    }
}
