/*
 * Builds a product list in native memory: two products holding three patches, with every string
 * field filled in. It then runs GenerateReport once for each report type and reads the XML files
 * it writes into the test assembly's folder. The same list also shows that an unknown report type
 * writes no file, and the base path check ties that folder to GetReportXmlBasePath.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public unsafe class ReportTests
{
	/// <summary>
	/// Ends with a separator, so file names can be appended directly, and it must equal the base
	/// path the module produces.
	/// </summary>
	private static readonly string Folder = Path.GetDirectoryName(typeof(Module1).Assembly.Location) + Path.DirectorySeparatorChar;

	private static CPatchInfo* Patch(string id, string product, string date, int status)
	{
		// The block comes back zeroed, so any field not written below stays 0.
		CPatchInfo* patch = Native.Alloc<CPatchInfo>(7752);
		Native.Write(Module1.GetPatchId(patch), id);
		// The version depends on the id length: "KB333" gives "1.0.5".
		Native.Write(Module1.GetPatchVersion(patch), "1.0." + id.Length);
		Native.Write(Module1.GetPatchDescription(patch), "Fixes " + id);
		Native.Write(Module1.GetPatchProduct(patch), product);
		Native.Write(Module1.GetPatchLanguage(patch), "en-US");
		Native.Write(Module1.GetPatchFileName(patch), id + ".msu");
		Native.Write(Module1.GetPatchTargetPath(patch), "C:\\target\\" + id);
		Native.Write(Module1.GetPatchLocalPath(patch), "C:\\cache\\" + id);
		Native.Write(Module1.GetPatchUrl(patch), "http://localhost/" + id);
		Native.Write(Module1.GetPatchHash(patch), "hash-" + id);
		Native.Write(Module1.GetPatchSignature(patch), "signed-" + id);
		Native.Write(Module1.GetPatchDate(patch), date);
		*(int*)((nint)patch + 7664) = 1000 + id.Length;
		*(int*)((nint)patch + 940) = 2;
		*(int*)((nint)patch + 7676) = status;
		return patch;
	}

	// A vector of pointers: first, last and end at 4, 8 and 12 of the given object.
	private static void Vector(void* owner, params IntPtr[] items)
	{
		// Allocates at least 4 bytes, so an empty vector still gets valid storage whose first and
		// last pointers are equal.
		int* storage = Native.Alloc<int>(Math.Max(items.Length, 1) * 4);
		for (int index = 0; index < items.Length; index++)
		{
			// Pointers are stored as 32-bit ints, which works only because Native.Alloc hands out
			// low-heap addresses.
			storage[index] = (int)items[index];
		}
		*(int*)((nint)owner + 4) = (int)storage;
		*(int*)((nint)owner + 8) = (int)(storage + items.Length);
		*(int*)((nint)owner + 12) = (int)(storage + items.Length);
	}

	private static CProductList* TwoProductsThreePatches()
	{
		CProduct* office = Native.Alloc<CProduct>(708);
		// The product name is stored as UTF-16 text at offset 4.
		Native.Write((char*)((nint)office + 4), "Office");
		// KB22 is the only patch with an empty date and status 0.
		Vector(Module1.GetProductItems(office), (IntPtr)Patch("KB1", "Office", "2026-12-01", 3), (IntPtr)Patch("KB22", "Office", "", 0));
		CProduct* browser = Native.Alloc<CProduct>(708);
		Native.Write((char*)((nint)browser + 4), "Browser");
		Vector(Module1.GetProductItems(browser), (IntPtr)Patch("KB333", "Browser", "2026-12-02", 4));
		CProductList* list = Native.Alloc<CProductList>(16);
		// The 16-byte list object holds nothing but the vector fields at offsets 4 to 15.
		Vector(list, (IntPtr)office, (IntPtr)browser);
		return list;
	}

	private static string[] Values(XDocument report, string field)
	{
		// Casting a missing element to string gives null rather than throwing.
		return report.Root.Elements().Select(element => (string)element.Element(field)).ToArray();
	}

	[Fact]
	public void EachReportTypeWritesItsFile()
	{
		CProductList* list = TwoProductsThreePatches();
		Assert.Equal(1, Module1.GenerateReport(null, list, REPORT_TYPE.REPORT_PRODUCTS));
		Assert.Equal(1, Module1.GenerateReport(null, list, REPORT_TYPE.REPORT_PATCHES));
		Assert.Equal(1, Module1.GenerateReport(null, list, REPORT_TYPE.REPORT_HISTORY));

		XDocument products = XDocument.Load(Folder + "Products.xml");
		Assert.Equal(new[] { "Office", "Browser" }, Values(products, "Name"));
		// Each count comes from the size of that product's patch vector.
		Assert.Equal(new[] { "2", "1" }, Values(products, "PatchCount"));

		XDocument patches = XDocument.Load(Folder + "Patches.xml");
		Assert.Equal(new[] { "KB1", "KB22", "KB333" }, Values(patches, "Id"));
		XElement patch = patches.Root.Elements("Patch").Last();
		// Expects a fixed element order; "1005" is 1000 plus the length of "KB333".
		Assert.Equal(new[] { "KB333", "1.0.5", "Fixes KB333", "Browser", "en-US", "KB333.msu", "C:\\target\\KB333", "C:\\cache\\KB333",
			"http://localhost/KB333", "hash-KB333", "signed-KB333", "1005", "2", "4", "2026-12-02" }, patch.Elements().Select(element => element.Value).ToArray());

		XDocument history = XDocument.Load(Folder + "History.xml");
		// KB22, the patch with status 0 and no date, is left out of the history.
		Assert.Equal(new[] { "KB1", "KB333" }, Values(history, "Id"));
		Assert.Equal(new[] { "Id", "Product", "Status", "Date" }, history.Root.Elements().First().Elements().Select(element => element.Name.LocalName).ToArray());
		Assert.Equal(new[] { "3", "4" }, Values(history, "Status"));
	}

	[Fact]
	public void UnknownReportTypeWritesNothing()
	{
		string[] names = { "Products.xml", "Patches.xml", "History.xml" };
		foreach (string name in names)
		{
			// Deleting the files first means the existence check only sees files written by this
			// call.
			File.Delete(Folder + name);
		}
		// Even an unknown type returns 1.
		Assert.Equal(1, Module1.GenerateReport(null, TwoProductsThreePatches(), (REPORT_TYPE)3));
		Assert.All(names, name => Assert.False(File.Exists(Folder + name)));
	}

	[Fact]
	public void ReportBasePathIsTheModulesFolder()
	{
		// Buffer of 260 characters for the module to fill with a null-terminated path.
		char* path = stackalloc char[260];
		Module1.GetReportXmlBasePath(null, path);
		Assert.Equal(Folder, new string(path));
	}
}
