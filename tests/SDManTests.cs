/*
 * Tests drive the SDMan window through reflection on its private members: button1_Click fills
 * listBox1 with class names, selecting a class fills listBox2 and textBox2, and selecting a device
 * fills listBox3 with resource lines. Every read or change of the form goes through form.Invoke,
 * so it runs on the window's own thread. xUnit builds a new test object per test, so each test
 * gets a fresh form from the field initializer, and Dispose closes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

// SDMan's three lists over the SetupAPI stand-in and its shipped table (stubs/setupapi/devices.txt);
// libsetupapi.so / libcfgmgr32.so come from LD_LIBRARY_PATH. The window lives on a UI thread (Ui).
public class SDManTests : IDisposable
{
	static SDManTests()
	{
		// the stand-in reads SETUPAPI_TABLE at its first call
		Environment.SetEnvironmentVariable("SETUPAPI_TABLE", Path.GetFullPath(Path.Combine(
			AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/setupapi/devices.txt")));
	}

	const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Instance;
	readonly SDMan.WinForm form = Ui.Make(() => new SDMan.WinForm());

	public void Dispose() { Ui.Close(form); }

	/// <summary>
	/// n picks the field listBox1, listBox2 or listBox3 by name; any other n makes GetField return
	/// null and the cast call throw.
	/// </summary>
	ListBox List(int n) { return (ListBox)typeof(SDMan.WinForm).GetField("listBox" + n, Priv).GetValue(form); }

	/// <summary>
	/// The items are turned into strings on the UI thread and copied into an array, so the
	/// assertion compares a snapshot instead of the live collection.
	/// </summary>
	string[] Items(int n) { return (string[])form.Invoke((Func<string[]>)(() => List(n).Items.Cast<object>().Select(o => o.ToString()).ToArray())); }

	void Select(int n, int index)
	{
		// the list raises its SelectedIndexChanged handler
		form.Invoke((MethodInvoker)(() => List(n).SelectedIndex = index));
	}

	void EnumerateClasses()
	{
		// The click handler is called directly with a null sender, just as a click on the button
		// would run it.
		form.Invoke((MethodInvoker)(() => typeof(SDMan.WinForm).GetMethod("button1_Click", Priv).Invoke(form, new object[] { null, EventArgs.Empty })));
	}

	[Fact]
	public void ClassesWithPresentDevicesAreListed()
	{
		EnumerateClasses();
		Assert.Equal(new[] { "Ports", "MEDIA" }, Items(1));
	}

	[Fact]
	public void DevicesOfSelectedClassAreListed()
	{
		EnumerateClasses();
		Select(1, 0);
		Assert.Equal(new[] { "HUAWEI Mobile Connect - 3G PC UI Interface (COM5)", "ZTE NMEA Device (COM6)",
			"Communications Port (COM1)" }, Items(2));
		Assert.Equal("Ports (COM & LPT)", form.Invoke((Func<string>)(() => ((TextBox)typeof(SDMan.WinForm).GetField("textBox2", Priv).GetValue(form)).Text)));
	}

	/// <summary>
	/// Each expected list is one string split on '|', so an empty field is a blank line; for
	/// example "2F8 - 2FF||IRQ:" expects an empty item between the last port range and the IRQ
	/// heading.
	/// </summary>
	[Theory]
	[InlineData(0, 2, "Ports:|03F8 - 03FF|3F8 - 3FF|2F8 - 2FF||IRQ:|4|3 - 7")]
	[InlineData(1, 0, "Memory:|E8000000 - E8003FFF|E8000000 - E8003FFF||DMA:|DMA Chan.:1|1 - 3|DMA Chan.:5|")]
	public void ResourcesOfSelectedDeviceAreListed(int classIndex, int deviceIndex, string expected)
	{
		EnumerateClasses();
		Select(1, classIndex);
		Select(2, deviceIndex);
		Assert.Equal(expected.Split('|'), Items(3));
	}

	[Fact]
	public void UnknownClassIsReportedInTheDeviceList()
	{
		EnumerateClasses();
		form.Invoke((MethodInvoker)(() =>
		{
			// The name is added to listBox1 and an empty entry to DevCl in the same step, so index
			// 2 exists in both collections when it is selected.
			List(1).Items.Add("NoSuchClass");
			((System.Collections.ArrayList)typeof(SDMan.WinForm).GetField("DevCl", Priv).GetValue(form)).Add("");
		}));
		Select(1, 2);
		Assert.Equal(new[] { "Ports", "MEDIA", "NoSuchClass" }, Items(1));
		Assert.Equal(new[] { "Incorrect name of Class" }, Items(2));
	}

	[Fact]
	public void UnknownClassNameGivesMinus2()
	{
		StringBuilder value = new StringBuilder("old");
		// Called without the form: an unknown class name returns -2 and leaves the buffer empty,
		// overwriting its old text.
		Assert.Equal(-2, DevInfo.DeviceInfo.EnumerateDevices(0, "NoSuchClass", value));
		Assert.Equal("", value.ToString());
	}
}
