using System.Collections.Generic;

namespace PlayerIOClient {
	/// <summary>
	/// One room of a room listing, as the ListRooms callback sees it.
	/// </summary>
	public class RoomInfo {
		public string Id;
		public string RoomType;
		public int OnlineUsers;
		public Dictionary<string, string> RoomData;
	}
}
