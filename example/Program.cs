/*
 * Runs the object picker with multiple selection and a scope taken from the command line, prints
 * each chosen object, then runs the container browser and prints the path it returns.
 */
using System;
using ElreVan.DirectoryService;

class Program
{
	static void Main(string[] args)
	{
		var picker = new DSObjectPicker { MultiSelect = true };
		// Enum.Parse accepts a single ScopeFilter name or a comma-separated list such as "Users,
		// Groups", which combines the flags.
		picker.SetScope((DSObjectPicker.ScopeFilter)Enum.Parse(typeof(DSObjectPicker.ScopeFilter), args[0]));
		if (!picker.ShowDialog(IntPtr.Zero))
			Console.WriteLine("No object chosen.");
		else foreach (var o in picker.SelectedObject)
			Console.WriteLine($"{o.Class}\t{o.Name}\t{o.UPN}\t{o.ADsPath}");
		var browser = new DsBrowseContainer();
		Console.WriteLine(browser.ShowDialog(IntPtr.Zero) ? browser.Path : "No container chosen.");
	}
}
