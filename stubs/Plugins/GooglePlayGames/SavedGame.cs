// Stands in for the Google Play Games plug-in's saved games (GooglePlayGames.BasicApi.SavedGame): saved games kept in
// memory by file name; the selection dialog is closed without a choice.
using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus
    {
        Success
    }

    public enum SelectUIStatus
    {
        SavedGameSelected,
        UserClosedUI
    }

    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime
    }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate();
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        void Delete(ISavedGameMetadata metadata);

        void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
            Action<SelectUIStatus, ISavedGameMetadata> callback);
    }

    internal class SavedGameMetadata : ISavedGameMetadata
    {
        public string Filename { get; }

        public SavedGameMetadata(string filename)
        {
            Filename = filename;
        }
    }

    /// <summary>
    /// Each file name holds the bytes last committed to it; a file never written holds none.
    /// </summary>
    internal class SavedGameClient : ISavedGameClient
    {
        private readonly Dictionary<string, byte[]> _games = new Dictionary<string, byte[]>();

        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            callback(SavedGameRequestStatus.Success, new SavedGameMetadata(filename));
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            // Keeps the caller's array itself, so later changes to it show in reads, unlike the
            // plug-in, which sends the bytes to the cloud.
            _games[metadata.Filename] = updatedBinaryData;
            callback(SavedGameRequestStatus.Success, metadata);
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback) =>
            completedCallback(SavedGameRequestStatus.Success, _games.TryGetValue(metadata.Filename, out var data) ? data : new byte[0]);

        public void Delete(ISavedGameMetadata metadata) => _games.Remove(metadata.Filename);

        public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
            Action<SelectUIStatus, ISavedGameMetadata> callback) => callback(SelectUIStatus.UserClosedUI, null);
    }
}
