using System.Collections.Generic;

namespace PlayerIOClient.Internal {
	/// <summary>
	/// Turns the public shapes into message classes and back. A null dictionary stays null, so the
	/// field is left off the wire; a null room list becomes an empty array.
	/// </summary>
	internal static class Converter {
		public static List<PlayerIOService.KeyValue> Convert(Dictionary<string, string> dictionary) {
			if(dictionary == null) {
				return null;
			}
			var result = new List<PlayerIOService.KeyValue>();
			foreach(var pair in dictionary) {
				result.Add(new PlayerIOService.KeyValue() { Key = pair.Key, Value = pair.Value });
			}
			return result;
		}

		public static RoomInfo[] Convert(List<PlayerIOService.RoomInfoMessage> rooms) {
			if(rooms == null) {
				return new RoomInfo[0];
			}
			var result = new RoomInfo[rooms.Count];
			for(int i = 0; i < rooms.Count; i++) {
				result[i] = new RoomInfo() { Id = rooms[i].Id, RoomType = rooms[i].RoomType, OnlineUsers = rooms[i].OnlineUsers, RoomData = Convert(rooms[i].RoomData) };
			}
			return result;
		}

		/// <summary>
		/// A KeyValue list, null included, as a dictionary; a later pair with the same key wins.
		/// </summary>
		public static Dictionary<string, string> Convert(List<PlayerIOService.KeyValue> pairs) {
			var result = new Dictionary<string, string>();
			if(pairs != null) {
				foreach(var pair in pairs) {
					result[pair.Key] = pair.Value;
				}
			}
			return result;
		}
	}
}
