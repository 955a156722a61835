using System;
using Microsoft.Win32;
using VctManagement;

namespace VctCleanup
{
	/// <summary>
	/// VctCleanup [-i] &lt;assembly-token&gt; [&lt;path&gt; &lt;key&gt;]: removes the VCT add-ins, progIDs
	/// and classes of the assembly from HKEY_CURRENT_USER, and path\key when given, then shows the
	/// report. With -i each deletion is confirmed in a message box and the report is a dialog.
	/// </summary>
	class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			bool interactive = args.Length > 0 && args[0] == "-i";
			int first = interactive ? 1 : 0;
			if (args.Length != first + 1 && args.Length != first + 3) {
				Console.Error.WriteLine("usage: VctCleanup [-i] <assembly-token> [<path> <key>]");
				return 2;
			}
			Report.Instance = new Report(interactive);
			RegistryTools.PruneRegistryAddins(Registry.CurrentUser);
			RegistryTools.PruneRegistryClasses(Registry.CurrentUser, args[first]);
			if (args.Length == first + 3)
				RegistryTools.PruneRegistry(Registry.CurrentUser, args[first + 1], args[first + 2]);
			Report.Instance.ShowReport();
			return 0;
		}
	}
}
