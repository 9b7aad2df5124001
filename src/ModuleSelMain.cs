using System.Net;
using Microsoft.VisualBasic;

namespace sqlProc
{
    static partial class ModuleSel
    {
		// sqlProc.exe USERID: one pass over the new rows of the call log.
		public static void Main()
		{
			get_kt(Interaction.Command());
		}

		// Fetches the page with a plain GET and returns its text.
		private static string getSrc(string url)
		{
			using (WebClient wc = new WebClient())
			{
				return wc.DownloadString(url);
			}
		}
	}
}
