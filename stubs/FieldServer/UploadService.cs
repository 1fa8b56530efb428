// Stand-in for the binary upload entry point: the files the app sends into the upload slots that
// CreateBinaryStoreUploadSlots handed out, whole (Upload) or in parts (UploadPart).
using System;
using Field.Service;

namespace FieldServer
{
	public class UploadService
	{
		readonly Store _store;

		public UploadService(Store store)
		{
			_store = store;
		}

		public object Handle(Command command)
		{
			var slot = command.Arg<string>("slotGuid");
			var data = command.Arg<byte[]>("fileData") ?? new byte[0];
			lock (_store.TaskLock)
			{
				if (slot == null || !_store.UploadSlots.TryGetValue(slot, out var stored))
					throw new CommandException("ServerError", "Unknown upload slot");
				switch (command.Name)
				{
					case "Upload":
						_store.UploadSlots[slot] = data;
						break;
					case "UploadPart":
						var offset = command.Arg<long>("offset");
						var total = command.Arg<long>("totalsize");
						if (offset < 0 || total < 0 || offset + data.Length > total)
							throw new CommandException("ServerError", "Part outside the file");
						if (stored == null || stored.Length != total)
							Array.Resize(ref stored, (int)total);
						Array.Copy(data, 0, stored, offset, data.Length);
						_store.UploadSlots[slot] = stored;
						break;
					default:
						throw new CommandException("ServerError", "Unknown command " + command.Name);
				}
			}
			return new RemoteResponse();
		}
	}
}
