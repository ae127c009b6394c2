/*
 * Turns a client command into the operation object that will carry it out. The first parameter of
 * the command is read as a file-operation code, and that code picks which operation class to
 * build. The chosen operation is stored back on the same command. The boolean result tells the
 * dispatcher whether this parser accepted the command, so a false lets another parser try it.
 */
using CyClone.Operations;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using System;

namespace CyClone.Commanding
{
	public class cyCommandParser : CommandParserBase
	{
		/// <summary>
		/// Returns true only after setting cmd.Operation. Each operation is built from the whole
		/// command, so it can read its own arguments from the remaining parameters.
		/// </summary>
		public override bool TryParse(IDispatcherCommand cmd)
		{
			// Only commands that arrive from a client are handled here. Any other command type is
			// declined without being inspected.
			if (cmd.Type != CommandType.FromClient)
			{
				return false;
			}

			// With no parameters there is no operation code to read, so the command is declined
			// instead of failing on index 0.
			if (cmd.ParamsArray.Length < 1)
			{
				return false;
			}

			// The first parameter is cast straight to FileOperations. For example, the code for
			// FileOperations.DeleteFile produces a DeleteFileOperation.
			switch ((FileOperations)cmd.ParamsArray[0])
			{
				case FileOperations.GetFileInfo:
					cmd.Operation = new GetFileInfoOperation(cmd);
					return true;

				case FileOperations.SetFileTime:
					cmd.Operation = new SetFileTimeOperation(cmd);
					return true;

				case FileOperations.SetFileAttributes:
					cmd.Operation = new SetFileAttributesOperation(cmd);
					return true;

				case FileOperations.FileExist:
					cmd.Operation = new FileExistOperation(cmd);
					return true;

				case FileOperations.CreateEnumerationContext:
					cmd.Operation = new CreateEnumerationContextOperation(cmd);
					return true;

				case FileOperations.DirectoryGetFiles:
					cmd.Operation = new DirectoryGetFilesOperation(cmd);
					return true;

				case FileOperations.DirectoryGetDirectories:
					cmd.Operation = new DirectoryGetDirectoriesOperation(cmd);
					return true;

				case FileOperations.GetFilesSystemEntries:
					cmd.Operation = new GetFilesSystemEntriesOperation(cmd);
					return true;

				case FileOperations.MoveFileOrDirectoryOperation:
					cmd.Operation = new MoveFileOrDirectoryOperation(cmd);
					return true;

				case FileOperations.GetDiffList:
					cmd.Operation = new GetDiffListOperation(cmd);
					return true;

				case FileOperations.GetDirectorySize:
					cmd.Operation = new GetDirectorySizeOperation(cmd);
					return true;

				case FileOperations.CreateStructure:
					cmd.Operation = new StructureOperation(cmd);
					return true;

				case FileOperations.GetStructure:
					cmd.Operation = new GetStructureOperation(cmd);
					return true;

				case FileOperations.CreateDirectory:
					cmd.Operation = new CreateDirectoryOperation(cmd);
					return true;

				case FileOperations.DeleteDirectory:
					cmd.Operation = new DeleteDirectoryOperation(cmd);
					return true;

				case FileOperations.DeleteFile:
					cmd.Operation = new DeleteFileOperation(cmd);
					return true;

				case FileOperations.DirectoryExist:
					cmd.Operation = new DirectoryExistOperation(cmd);
					return true;

				case FileOperations.StreamOpen:
					cmd.Operation = new StreamOpenOperation(cmd);
					return true;

				case FileOperations.StreamClose:
					cmd.Operation = new StreamCloseOperation(cmd);
					return true;

				case FileOperations.StreamWrite:
					cmd.Operation = new StreamWriteOperation(cmd);
					return true;

				case FileOperations.StreamRead:
					cmd.Operation = new StreamReadOperation(cmd);
					return true;

				// Seek, SetLength and Flush all build the same BaseStreamOperation. That class has
				// to tell the three apart from the command itself.
				case FileOperations.StreamSeek:
					cmd.Operation = new BaseStreamOperation(cmd);
					return true;

				case FileOperations.StreamSetLength:
					cmd.Operation = new BaseStreamOperation(cmd);
					return true;

				case FileOperations.StreamFlush:
					cmd.Operation = new BaseStreamOperation(cmd);
					return true;

				case FileOperations.StreamHash:
					cmd.Operation = new StreamHashOperation(cmd);
					return true;

				case FileOperations.MutilcastStream:
					cmd.Operation = new MulticastStreamOperation(cmd);
					return true;

				case FileOperations.GetDriveInfos:
					cmd.Operation = new GetDriveInfosOperation(cmd);
					return true;

				case FileOperations.GetDriveInfo:
					cmd.Operation = new GetDriveInfoOperation(cmd);
					return true;

				case FileOperations.CreateJunction:
					cmd.Operation = new CreateJunctionOperation(cmd);
					return true;

				case FileOperations.DeleteJunction:
					cmd.Operation = new DeleteJunctionOperation(cmd);
					return true;

				case FileOperations.JunctionExist:
					cmd.Operation = new JunctionPointExistOperation(cmd);
					return true;
			}

			// An operation code that matches no case is declined rather than rejected with an
			// exception.
			return false;
		}
	}
}
