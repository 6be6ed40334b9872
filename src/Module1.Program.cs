using System;
using System.IO;
using System.Xml;

// The program's members that the decompiled file calls and does not hold: the downloader's
// constructor, the string vector's allocation, the path helpers and the report writers.
internal static partial class Module1
{
	internal unsafe static CHTTPDownloader* ConstructHTTPDownloader(CHTTPDownloader* self)
	{
		// The whole object starts cleared, so the session, connection and request handles at 8, 12
		// and 16 are null and CloseHandles skips them.
		for (int offset = 0; offset < 1616; offset += 4)
		{
			*(int*)((nint)self + offset) = 0;
		}
		return self;
	}

	internal unsafe static DisposableValue* AllocateValues(CopyOnlyBlock* self, uint count)
	{
		return (DisposableValue*)@new(count * 28);
	}

	internal static void ThrowVectorTooLong()
	{
		throw new InvalidOperationException("vector<T> too long");
	}

	/// <summary>
	/// This removes every trailing backslash and returns 0. An empty value is left alone and returns
	/// 1, so AppendBackSlash leaves an empty path unchanged.
	/// </summary>
	internal unsafe static int TrimTailBackSlash(DisposableValue* sPath)
	{
		uint length = ValueLength(sPath);
		if (length == 0)
		{
			return 1;
		}
		while (length != 0 && *CharAt(sPath, length - 1) == '\\')
		{
			length--;
		}
		AssignRange(sPath, sPath, 0u, length);
		return 0;
	}

	/// <summary>
	/// This writes the folder that holds the module's assembly, with a trailing separator, into a
	/// 260-character buffer. A longer folder is cut to fit with its terminator.
	/// </summary>
	internal unsafe static void GetAPMPath(char* out_szAPMPath)
	{
		string folder = Path.GetDirectoryName(typeof(Module1).Assembly.Location) + Path.DirectorySeparatorChar;
		int length = Math.Min(folder.Length, 259);
		for (int index = 0; index < length; index++)
		{
			out_szAPMPath[index] = folder[index];
		}
		out_szAPMPath[length] = '\0';
	}

	internal unsafe static void GenerateProductsReport(CReportGenerator* self, CProductList* productList)
	{
		using (XmlWriter writer = OpenReport(self, "Products.xml", "Products"))
		{
			for (uint product = (uint)(*(int*)((nint)productList + 4)); product != (uint)(*(int*)((nint)productList + 8)); product += 4)
			{
				CProduct* item = (CProduct*)(*(int*)product);
				PatchInfoVector* patches = GetProductItems(item);
				writer.WriteStartElement("Product");
				writer.WriteElementString("Name", new string((char*)((nint)item + 4)));
				writer.WriteElementString("PatchCount", GetCount((UIntVector*)patches).ToString());
				writer.WriteEndElement();
			}
		}
	}

	internal unsafe static void GeneratePatchesReport(CReportGenerator* self, CProductList* productList)
	{
		WritePatchReport(self, productList, "Patches.xml", "Patches", history: false);
	}

	internal unsafe static void GenerateHistoryReport(CReportGenerator* self, CProductList* productList)
	{
		WritePatchReport(self, productList, "History.xml", "History", history: true);
	}

	internal unsafe static XmlWriter OpenReport(CReportGenerator* self, string fileName, string root)
	{
		char* basePath = stackalloc char[260];
		GetReportXmlBasePath(self, basePath);
		XmlWriter writer = XmlWriter.Create(new string(basePath) + fileName, new XmlWriterSettings { Indent = true });
		writer.WriteStartElement(root);
		return writer;
	}

	/// <summary>
	/// This writes one Patch element for each patch of every product. The history keeps only the
	/// patches that carry a date, with their id, product, status and date.
	/// </summary>
	internal unsafe static void WritePatchReport(CReportGenerator* self, CProductList* productList, string fileName, string root, bool history)
	{
		using (XmlWriter writer = OpenReport(self, fileName, root))
		{
			for (uint product = (uint)(*(int*)((nint)productList + 4)); product != (uint)(*(int*)((nint)productList + 8)); product += 4)
			{
				PatchInfoVector* patches = GetProductItems((CProduct*)(*(int*)product));
				for (uint patch = (uint)(*(int*)((nint)patches + 4)); patch != (uint)(*(int*)((nint)patches + 8)); patch += 4)
				{
					CPatchInfo* info = (CPatchInfo*)(*(int*)patch);
					if (history && *GetPatchDate(info) == '\0')
					{
						continue;
					}
					writer.WriteStartElement("Patch");
					writer.WriteElementString("Id", new string(GetPatchId(info)));
					if (!history)
					{
						writer.WriteElementString("Version", new string(GetPatchVersion(info)));
						writer.WriteElementString("Description", new string(GetPatchDescription(info)));
					}
					writer.WriteElementString("Product", new string(GetPatchProduct(info)));
					if (!history)
					{
						writer.WriteElementString("Language", new string(GetPatchLanguage(info)));
						writer.WriteElementString("FileName", new string(GetPatchFileName(info)));
						writer.WriteElementString("TargetPath", new string(GetPatchTargetPath(info)));
						writer.WriteElementString("LocalPath", new string(GetPatchLocalPath(info)));
						writer.WriteElementString("Url", new string(GetPatchUrl(info)));
						writer.WriteElementString("Hash", new string(GetPatchHash(info)));
						writer.WriteElementString("Signature", new string(GetPatchSignature(info)));
						writer.WriteElementString("Size", GetPatchSize(info).ToString());
						writer.WriteElementString("Type", GetPatchType(info).ToString());
					}
					writer.WriteElementString("Status", GetPatchStatus(info).ToString());
					writer.WriteElementString("Date", new string(GetPatchDate(info)));
					writer.WriteEndElement();
				}
			}
		}
	}
}
