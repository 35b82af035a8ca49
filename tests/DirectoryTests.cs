/*
 * Tests the picker and the container browser against a directory described by the file named in
 * DSOP_DIRECTORY. Show builds a picker with one scope, asserts the dialog's result and returns the
 * picker for inspection.
 */
using System;
using System.IO;
using System.Linq;
using ElreVan.DirectoryService;
using Xunit;
using Filter = ElreVan.DirectoryService.DSObjectPicker.ScopeFilter;

public class DirectoryTests
{
	static DSObjectPicker Show(bool multiSelect, Filter filter, bool chosen)
	{
		var picker = new DSObjectPicker { MultiSelect = multiSelect };
		picker.SetScope(filter);
		Assert.Equal(chosen, picker.ShowDialog(IntPtr.Zero));
		return picker;
	}

	[Fact]
	public void PicksUsersAndGroups()
	{
		// Expected lines hold name, path, class and UPN separated by tabs. TrimEnd drops the
		// trailing tab when the UPN is empty, which is why group lines end with the class.
		Assert.Equal(File.ReadAllLines(Environment.GetEnvironmentVariable("DSOP_DIRECTORY")).Where(l => l.Contains("\tuser\t") || l.EndsWith("\tgroup")),
			Show(true, Filter.Users | Filter.Groups, true).SelectedObject.Select(o => $"{o.Name}\t{o.ADsPath}\t{o.Class}\t{o.UPN}".TrimEnd()));
	}

	[Fact]
	public void PickerRules()
	{
		var one = Show(false, Filter.Groups, true);
		Assert.Equal("Admins", one.SelectedObject.Single().Name);
		// Dispose is expected to clear SelectedObject, and a cancelled dialog is expected to leave
		// it null.
		one.Dispose();
		Assert.Null(one.SelectedObject);
		Assert.Null(Show(true, Filter.Contacts, false).SelectedObject);
	}

	[Fact]
	public void BrowsesForContainer()
	{
		var browser = new DsBrowseContainer();
		Assert.True(browser.ShowDialog(IntPtr.Zero));
		Assert.Equal("LDAP://OU=Staff,DC=corp", browser.Path);
		string directory = Environment.GetEnvironmentVariable("DSOP_DIRECTORY");
		// Pointing the variable at an empty file is expected to make the browser report no choice,
		// and the old value is restored afterwards.
		Environment.SetEnvironmentVariable("DSOP_DIRECTORY", "/dev/null");
		Assert.False(browser.ShowDialog(IntPtr.Zero));
		Environment.SetEnvironmentVariable("DSOP_DIRECTORY", directory);
	}
}
