/*
 * Checks the downloader factory, the closing of its handles and the command copy functions. The
 * tests work on raw memory at fixed offsets and free what they allocate with Module1.delete. The
 * handle offsets 8, 12 and 16 and the object sizes match the layouts declared for these types.
 */
using System;
using Xunit;

public unsafe class CommandTests
{
	[Fact]
	public void CreateDownloaderMakesOnlyTheHttpDownloader()
	{
		IDownloader* downloader = Module1.CreateDownloader(null, 500);
		Assert.True(downloader != null);
		// A fresh downloader has all three handles at 8, 12 and 16 still zero.
		Assert.Equal(new[] { 0, 0, 0 }, new[] { *(int*)((nint)downloader + 8), *(int*)((nint)downloader + 12), *(int*)((nint)downloader + 16) });
		// Any value other than 500 gets null, so only that one kind of downloader is made.
		Assert.True(Module1.CreateDownloader(null, 501) == null);
		Module1.delete(downloader);
	}

	[Fact]
	public void CloseHandlesClosesAndClearsEachHandle()
	{
		CHTTPDownloader* downloader = Module1.ConstructHTTPDownloader(Native.Alloc<CHTTPDownloader>(1616));
		fixed (char* agent = "updater")
		{
			// Offsets 8, 12 and 16 each get their own open handle.
			for (int offset = 8; offset <= 16; offset += 4)
			{
				*(int*)((nint)downloader + offset) = (int)Module1.WinHttpOpen(agent, 0, null, null, 0);
			}
		}
		Module1.CloseHandles(downloader);
		Assert.Equal(new[] { 0, 0, 0 }, new[] { *(int*)((nint)downloader + 8), *(int*)((nint)downloader + 12), *(int*)((nint)downloader + 16) });
		// The second call sees only zeroed handles and must pass over them without failing.
		Module1.CloseHandles(downloader);
	}

	// Copies an object filled with distinct bytes: the copied span must match and offset 0 stay clear.
	private static void AssertCopies(int size, int copiedLength, Action<IntPtr, IntPtr> copy)
	{
		byte* source = Native.Alloc<byte>(size);
		byte* target = Native.Alloc<byte>(size);
		for (int index = 0; index < size; index++)
		{
			source[index] = (byte)(index * 7 + 3);
		}
		copy((IntPtr)target, (IntPtr)source);
		// Offset 0 is read as a 32-bit integer, while the byte check below starts at 4 and covers
		// copiedLength bytes.
		Assert.Equal(0, *(int*)target);
		for (int index = 4; index < 4 + copiedLength; index++)
		{
			Assert.True(target[index] == source[index], "byte " + index);
		}
		Module1.delete(target);
		Module1.delete(source);
	}

	[Fact]
	public void CommandCopiesKeepOffsetZero()
	{
		// Each copied length is the size minus 4, so the 2104-byte object is compared over bytes 4
		// to 2103.
		AssertCopies(2104, 2100, (target, source) => Module1.CopyCheckUpdates((CCheckUpdates*)target, (CCheckUpdates*)source));
		AssertCopies(2096, 2092, (target, source) => Module1.CopyDownload((CDownload*)target, (CDownload*)source));
		AssertCopies(1044, 1040, (target, source) => Module1.CopyInstall((CInstall*)target, (CInstall*)source));
		AssertCopies(524, 520, (target, source) => Module1.CopyUninstall((CUninstall*)target, (CUninstall*)source));
		AssertCopies(1568, 1564, (target, source) => Module1.CopyImport((CImport*)target, (CImport*)source));
	}
}
