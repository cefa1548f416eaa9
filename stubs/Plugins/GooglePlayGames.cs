// Stand-in for the Google Play Games plug-in: sign-in signs in a local test user, achievements
// are accepted, and saved games are files in a folder under persistentDataPath. Every call
// completes at once with success.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames.BasicApi
{
	public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }

	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder EnableSavedGames() { return this; }
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus { Success = 1, TimeoutError = -1, InternalError = -2, AuthenticationError = -3, BadInputError = -4 }

	public enum ConflictResolutionStrategy { UseLongestPlaytime, UseOriginal, UseUnmerged }

	public interface ISavedGameMetadata
	{
		string Filename { get; }
		string Description { get; }
	}

	public class SavedGameMetadataUpdate
	{
		public string UpdatedDescription { get; private set; }

		public class Builder
		{
			private string description;

			public Builder WithUpdatedDescription(string description) { this.description = description; return this; }
			public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate { UpdatedDescription = description }; }
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		public const string TestUserId = "local-test-user";
		public const string TestUserName = "Test User";

		private static PlayGamesPlatform instance;
		private readonly LocalUser user = new LocalUser();
		private readonly SavedGameClient savedGame = new SavedGameClient();

		public static bool DebugLogEnabled { get; set; }
		public static PlayGamesPlatform Instance { get { return instance ?? (instance = new PlayGamesPlatform()); } }

		/// <summary>
		/// The configuration is ignored, and a new platform replaces any earlier one, so a user
		/// signed in before is signed out again; the plug-in keeps the configuration for its
		/// client.
		/// </summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration) { instance = new PlayGamesPlatform(); }

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return user; } }
		public ISavedGameClient SavedGame { get { return savedGame; } }

		public string GetUserDisplayName() { return user.authenticated ? TestUserName : string.Empty; }
		public void SignOut() { user.authenticated = false; }
		/// <summary>
		/// Progress is not sent anywhere and the callback always gets true, where the plug-in
		/// reports it to Play Games and can report failure.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(true); }
		public void ShowAchievementsUI() { }

		private class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				if (callback != null) callback(true);
			}
		}

		private class Metadata : ISavedGameMetadata
		{
			public string Filename { get; set; }
			public string Description { get; set; }
		}

		// Each saved game is the file <persistentDataPath>/SavedGames/<filename>.
		private class SavedGameClient : ISavedGameClient
		{
			private static string Folder
			{
				get
				{
					string folder = Path.Combine(Application.persistentDataPath, "SavedGames");
					Directory.CreateDirectory(folder);
					return folder;
				}
			}

			/// <summary>
			/// Source and strategy are ignored and nothing is read or created: the metadata only
			/// carries the name, unlike the plug-in, which opens the saved game on the service.
			/// </summary>
			public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
			{
				callback(SavedGameRequestStatus.Success, new Metadata { Filename = filename });
			}

			public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
			{
				File.WriteAllBytes(Path.Combine(Folder, metadata.Filename), updatedBinaryData ?? new byte[0]);
				callback(SavedGameRequestStatus.Success, new Metadata { Filename = metadata.Filename, Description = updateForMetadata != null ? updateForMetadata.UpdatedDescription : metadata.Description });
			}

			public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
			{
				string path = Path.Combine(Folder, metadata.Filename);
				completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
			}

			public void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback)
			{
				List<ISavedGameMetadata> list = new List<ISavedGameMetadata>();
				foreach (string path in Directory.GetFiles(Folder)) list.Add(new Metadata { Filename = Path.GetFileName(path) });
				callback(SavedGameRequestStatus.Success, list);
			}
		}
	}
}
