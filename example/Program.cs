using System;
using System.IO;

// Uses the module as the rest of the program would: a product list with one product and two
// patches, the patches report, and an HTTP downloader.
internal static unsafe class Program
{
	private static void Write(char* target, string text)
	{
		foreach (char c in text)
		{
			*target++ = c;
		}
		*target = '\0';
	}

	private static CPatchInfo* Patch(string id, string date)
	{
		CPatchInfo* patch = (CPatchInfo*)Module1.@new(7752);
		for (int offset = 0; offset < 7752; offset += 4)
		{
			*(int*)((nint)patch + offset) = 0;
		}
		Write(Module1.GetPatchId(patch), id);
		Write(Module1.GetPatchProduct(patch), "Office");
		Write(Module1.GetPatchFileName(patch), id + ".msu");
		Write(Module1.GetPatchUrl(patch), "http://localhost/patches/" + id + ".msu");
		Write(Module1.GetPatchDate(patch), date);
		return patch;
	}

	private static void Main()
	{
		// A product (708 bytes) with its name at 4 and its patches, a vector of pointers, at 692.
		CProduct* product = (CProduct*)Module1.@new(708);
		Write((char*)((nint)product + 4), "Office");
		int* patches = (int*)Module1.@new(8);
		patches[0] = (int)Patch("KB5001", "2026-12-01");
		patches[1] = (int)Patch("KB5002", "");
		PatchInfoVector* items = Module1.GetProductItems(product);
		*(int*)((nint)items + 4) = (int)patches;
		*(int*)((nint)items + 8) = *(int*)((nint)items + 12) = (int)(patches + 2);

		// The product list (16 bytes): a vector of product pointers at 4.
		CProductList* list = (CProductList*)Module1.@new(16);
		int* products = (int*)Module1.@new(4);
		products[0] = (int)product;
		*(int*)((nint)list + 4) = (int)products;
		*(int*)((nint)list + 8) = *(int*)((nint)list + 12) = (int)(products + 1);

		Module1.GenerateReport(null, list, REPORT_TYPE.REPORT_PATCHES);
		char* folder = stackalloc char[260];
		Module1.GetReportXmlBasePath(null, folder);
		string report = new string(folder) + "Patches.xml";

		IDownloader* downloader = Module1.CreateDownloader(null, 500);
		Console.WriteLine("HTTP downloader: " + (downloader != null ? "created" : "not created"));
		Module1.CloseHandles((CHTTPDownloader*)downloader);
		Console.WriteLine("Report: " + report);
		Console.WriteLine(File.ReadAllText(report));
	}
}
