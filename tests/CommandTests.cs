using System;
using Xunit;

public unsafe class CommandTests
{
	[Fact]
	public void CreateDownloaderMakesOnlyTheHttpDownloader()
	{
		IDownloader* downloader = Module1.CreateDownloader(null, 500);
		Assert.True(downloader != null);
		Assert.Equal(new[] { 0, 0, 0 }, new[] { *(int*)((nint)downloader + 8), *(int*)((nint)downloader + 12), *(int*)((nint)downloader + 16) });
		Assert.True(Module1.CreateDownloader(null, 501) == null);
		Module1.delete(downloader);
	}

	[Fact]
	public void CloseHandlesClosesAndClearsEachHandle()
	{
		CHTTPDownloader* downloader = Module1.aob(Native.Alloc<CHTTPDownloader>(1616));
		fixed (char* agent = "updater")
		{
			for (int offset = 8; offset <= 16; offset += 4)
			{
				*(int*)((nint)downloader + offset) = (int)Module1.WinHttpOpen(agent, 0, null, null, 0);
			}
		}
		Module1.CloseHandles(downloader);
		Assert.Equal(new[] { 0, 0, 0 }, new[] { *(int*)((nint)downloader + 8), *(int*)((nint)downloader + 12), *(int*)((nint)downloader + 16) });
		Module1.CloseHandles(downloader);
	}

	// Fills an object with distinct bytes, so that each copied field shows where it came from.
	private static byte* Filled(int size, byte seed)
	{
		byte* memory = Native.Alloc<byte>(size);
		for (int index = 0; index < size; index++)
		{
			memory[index] = (byte)(seed + index * 7);
		}
		return memory;
	}

	private static void AssertCopied(byte* target, byte* source, params (int Offset, int Length)[] fields)
	{
		Assert.Equal(0, *(int*)target);
		foreach (var (offset, length) in fields)
		{
			for (int index = offset; index < offset + length; index++)
			{
				Assert.True(target[index] == source[index], "byte " + index);
			}
		}
		Module1.delete(target);
		Module1.delete(source);
	}

	[Fact]
	public void CommandCopiesKeepOffsetZero()
	{
		byte* source = Filled(2104, 3);
		byte* target = Native.Alloc<byte>(2104);
		Module1.CopyCheckUpdates((CCheckUpdates*)target, (CCheckUpdates*)source);
		AssertCopied(target, source, (4, 2100));

		source = Filled(2096, 5);
		target = Native.Alloc<byte>(2096);
		Module1.CopyDownload((CDownload*)target, (CDownload*)source);
		AssertCopied(target, source, (4, 2092));

		source = Filled(1044, 7);
		target = Native.Alloc<byte>(1044);
		Module1.CopyInstall((CInstall*)target, (CInstall*)source);
		AssertCopied(target, source, (4, 1040));

		source = Filled(524, 9);
		target = Native.Alloc<byte>(524);
		Module1.CopyUninstall((CUninstall*)target, (CUninstall*)source);
		AssertCopied(target, source, (4, 520));

		source = Filled(1568, 11);
		target = Native.Alloc<byte>(1568);
		Module1.CopyImport((CImport*)target, (CImport*)source);
		AssertCopied(target, source, (4, 1564));
	}
}
