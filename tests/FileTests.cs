/*
 * Drives the file manager's open, seek, read and close through a 92-byte object with the file name
 * at 64 and the stream at 8. It also checks AppendBackSlash, DeleteFile and FreeSplitsOutput on
 * small inputs. The status codes are compared as plain numbers.
 */
using System;
using System.IO;
using Xunit;

public unsafe class FileTests
{
	private static CFileManager* Manager(string fileName)
	{
		CFileManager* manager = Native.Alloc<CFileManager>(92);
		Native.Value((DisposableValue*)((nint)manager + 64), fileName);
		return manager;
	}

	[Fact]
	public void FileManagerOpensSeeksReadsAndCloses()
	{
		string path = Path.GetTempFileName();
		File.WriteAllBytes(path, new byte[] { 10, 11, 12, 13, 14, 15 });
		CFileManager* manager = Manager(path);
		fixed (char* mode = "rb")
		{
			Assert.Equal(108, Module1.OpenFile(manager, mode));
			int stream = *(int*)((nint)manager + 8);
			// Opening again returns the same code and keeps the stream already at 8.
			Assert.Equal(108, Module1.OpenFile(manager, mode));
			Assert.Equal(stream, *(int*)((nint)manager + 8));

			byte[] buffer = new byte[8];
			long read;
			uint offset = 2;
			fixed (byte* bytes = buffer)
			{
				// Seeking to 2 makes the next read start at the byte value 12.
				Assert.Equal(0, Module1.SeekFile(manager, &offset));
				Assert.Equal(110, Module1.ReadFile(manager, bytes, 3, &read));
				Assert.Equal(3, read);
				Assert.Equal(new byte[] { 12, 13, 14 }, new[] { bytes[0], bytes[1], bytes[2] });
				// Only one of the six bytes is left, so a request for 8 reads 1 and returns a
				// different code.
				Assert.Equal(111, Module1.ReadFile(manager, bytes, 8, &read));
				Assert.Equal(1, read);
				Assert.Equal(15, bytes[0]);
			}
			Module1.CloseFile(manager);
			Assert.Equal(0, *(int*)((nint)manager + 8));

			CFileManager* missing = Manager(path + ".missing");
			Assert.Equal(109, Module1.OpenFile(missing, mode));
		}
		File.Delete(path);
	}

	[Fact]
	public void AppendBackSlashEndsAPathWithOneSeparator()
	{
		DisposableValue* path = Native.Alloc<DisposableValue>(28);
		// "dir" gains one backslash, a doubled trailing backslash is trimmed to one, and an empty
		// path stays empty with result 0.
		foreach (var (before, after, result) in new[] { ("dir", "dir\\", 1), ("C:\\updates\\patches\\\\", "C:\\updates\\patches\\", 1), ("", "", 0) })
		{
			Native.Value(path, before);
			Assert.Equal(result, Module1.AppendBackSlash(path));
			Assert.Equal(after, Native.Text(path));
			Module1.DestroyValue(path);
		}
	}

	[Fact]
	public void DeleteFileRemovesAFile()
	{
		string path = Path.GetTempFileName();
		fixed (char* name = path)
		{
			Assert.NotEqual(0, Module1.DeleteFile(name));
			Assert.False(File.Exists(path));
			// Once the file is gone, a second delete returns 0.
			Assert.Equal(0, Module1.DeleteFile(name));
		}
	}

	[Fact]
	public void FreeSplitsOutputFreesAndNullsEachEntry()
	{
		char** entries = (char**)Native.Alloc<int>(3 * 4);
		for (int index = 0; index < 3; index++)
		{
			*(int*)((nint)entries + index * 4) = (int)Module1.malloc(16);
		}
		int first = *(int*)entries;
		// A count of 0 leaves the first entry untouched; a count of 3 frees every entry and sets
		// each to zero.
		Module1.FreeSplitsOutput(entries, 0);
		Assert.Equal(first, *(int*)entries);
		Module1.FreeSplitsOutput(entries, 3);
		Assert.Equal(new[] { 0, 0, 0 }, new[] { *(int*)entries, *(int*)((nint)entries + 4), *(int*)((nint)entries + 8) });
	}
}
