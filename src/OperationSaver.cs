/*
 * Records the latest operations of the current match for debug use, prints them with a highlighted
 * start–end range, and sends a chosen range to the server as a named test case. SetOperationInfo
 * and PrintAllOperations both reset the list when the match ID changes. The range bounds come from
 * slider callbacks and the case metadata from setters. SetOperation writes a returned case file
 * into a desktop folder and queues a modal message either way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using RainierClientSDK;
using UnityEngine;

public class OperationSaver : ManagerSingleton<OperationSaver> {
    public override List<Type> Dependencies {
        get {
            return new List<Type>(){typeof(DebugManager), typeof(RainierManager)};
        }
    }

    protected override System.Collections.IEnumerator Initialize() {
        yield return null;
    }

    /// <summary>
    /// With ConditionalAttribute, calls to these methods are compiled out unless ENABLE_DEBUG is
    /// defined at the call site.
    /// </summary>
    [Conditional("ENABLE_DEBUG")]
    private void AddDebugCommands() {
    }

    void ChooseStartOp(float x) {
        // Slider values are truncated, e.g. 3.9 becomes 3.
        startOp = (int)x;
        RefreshSlidersAndMessages();
    }

    static void RefreshSlidersAndMessages() {
        DebugLayover.instance.EasyDebug.RefreshItems<DebugSlider>();
        DebugLayover.instance.EasyDebug.RefreshItems<DebugMessage>();
    }

    void ChooseEndOp(float x)
    {
        endOp = (int)x;
        RefreshSlidersAndMessages();
    }

    [Conditional("ENABLE_DEBUG")]
    public void SetOperationInfo(string matchID, string accountID, string operationID, string actionName, string originID, string targetID) {
        // A new match ID clears the list and records the ID; the operation that triggers the
        // switch is not itself added.
        if (currentMatch != matchID) {
            savedOperations.Clear();
            currentMatch = matchID;
        }
        else if (savedOperations.FindIndex(x => x.operationID == operationID) == -1) {
            // Operations already present by ID are skipped, and at 7 entries the oldest (index 0)
            // is dropped before adding.
            if (savedOperations.Count >= 7) {
                savedOperations.RemoveAt(0);
            }
            var originCard = CardInfo.Get(originID);
            var targetCard = CardInfo.Get(targetID);
            // Card names fall back to an empty string when the lookup returns null, which
            // PrintInfo treats as no origin or target.
            savedOperations.Add(new SavedOperationInfo(matchID, accountID, operationID, actionName, originCard == null ? "" : originCard.cardName, targetCard == null ? "" : targetCard.cardName));
        }

        if (DebugLayover.instance.DebugLayoverCanvas.enabled) {
            DebugLayover.instance.EasyDebug.RefreshItems<DebugMessage>();
        }
    }

    string PrintAllOperations() {
        if (NetworkMatchController.currentMatchInfo != null && currentMatch != NetworkMatchController.currentMatchInfo.matchID) {
            savedOperations.Clear();
            currentMatch = NetworkMatchController.currentMatchInfo.matchID;
        }

        if (savedOperations.Count > 0) {
            StringBuilder info = new StringBuilder();
            // Lists the newest entry first; indices from startOp to endOp inclusive are wrapped in
            // red rich-text tags, so the defaults 6..6 highlight only the seventh slot.
            for (int i = savedOperations.Count - 1; i >= 0; --i) {
                if (i <= endOp && i >= startOp) {
                    info.AppendLine($"<color=red>{i}) {savedOperations[i].PrintInfo()}</color>");
                }
                else {
                    info.AppendLine($"{i}) {savedOperations[i].PrintInfo()}");
                }
            }
            return info.ToString();
        }
        return "There are no operations";
    }


    void SetCaseName(string caseName) {
        this.caseName = caseName;
    }

    void SetSuites(string suites) {
        this.suites = suites;
    }

    void SetTags(string tags) {
        this.tags = tags;
    }

    void SetQTest(string qTestID) {
        this.qTestID = qTestID;
    }

    void SaveOperations(bool local) {
        // Nothing is sent unless a match is active, a case name is set, and startOp ≤ endOp <
        // savedOperations.Count.
        if (NetworkMatchController.currentMatchInfo != null && caseName != "" && endOp >= startOp && endOp < savedOperations.Count && startOp < savedOperations.Count) {
            string fileName = savedOperationsFolder + caseName + fileExtension;
            // A local save is skipped when a file with that case name already exists on the
            // desktop folder.
            if (!local || !File.Exists(fileName)) {
                List<string> operationInfo = new List<string>();
                foreach (var op in savedOperations) {
                    operationInfo.Add(op.PrintInfo());
                }

                // The count is endOp − startOp + 1 (start 2, end 5 gives 4), while operationInfo
                // carries every saved operation, and the operation ID sent is the one at endOp.
                MatchUserOperations.SendGameMessage(NetworkMatchController.currentMatchID, new SharedSDKUtils.ServerMessage(SharedSDKUtils.MessageType.SAVE_PLAYER_OPERATIONS, new object[] { caseName, endOp - startOp + 1, suites, tags, local, qTestID, operationInfo }, ClientHandler.instance.accountID, savedOperations[endOp].operationID, NetworkMatchController.currentMatchID));
            }
        }
    }

    /// <summary>
    /// Built from the user's Desktop path plus a subfolder, joined with forward slashes.
    /// </summary>
    readonly string savedOperationsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/RainierSavedOperations/";
    string fileExtension = ".json";
    string caseName = "";
    public List<SavedOperationInfo> savedOperations = new List<SavedOperationInfo>();
    public class SavedOperationInfo {
        public string matchID;
        public string accountID;
        public string operationID;
        string actionName;
        bool myTurn;
        string origin;
        string target;

        string info = "";

        public SavedOperationInfo(string matchID, string accountID, string operationID, string actionName, string origin, string target) {
            this.matchID = matchID;
            this.accountID = accountID;
            this.operationID = operationID;
            this.actionName = actionName;
            this.origin = origin;
            this.target = target;
            // Decided once at construction by comparing the operation's account with the client's
            // own account.
            myTurn = ClientHandler.instance.accountID == accountID;
        }

        public string PrintInfo() {
            // Built once and cached, e.g. a player action with origin X, action Hit and no target
            // gives "Player Action: X => Hit".
            if (info == "") {
                info = ((myTurn ? "Player Action: " : "Opponent Action: ")
                    + (origin != "" ? origin + " => " : "") + actionName + (target != "" ? " => " + target : ""));
            }
            return info;
        }
    }

    string currentMatch = "";

    /// <summary>
    /// Both range bounds start at 6, the last index the 7-entry cap allows.
    /// </summary>
    int endOp = 6;

    int startOp = 6;

    string suites = "";
    string tags = "";
    string qTestID = "";

    public void SetOperation(string[] info) {
        try {
            if (!Directory.Exists(savedOperationsFolder)) {
                Directory.CreateDirectory(savedOperationsFolder);
            }
            // info[0] is the file name without extension, info[1] the file contents, and info[2]
            // the text shown in the server modal.
            File.WriteAllText(savedOperationsFolder + info[0] + fileExtension, info[1]);
            var message = new List<ServerModalEntry>() { new ServerModalEntry(ServerModalEntryType.LONG_TEXT, info[2]) };
            RainierManager.ServerMessageQueue.Enqueue(new ServerModalMessage("Server Response", message));
        }
        catch (Exception) {
            var line = $"Operation failed to save! Please check input and try again.";
            var message = new List<ServerModalEntry>() { new ServerModalEntry(ServerModalEntryType.LONG_TEXT, line) };
            RainierManager.ServerMessageQueue.Enqueue(new ServerModalMessage("Local Response", message));
            // The failure modal is queued before the exception is rethrown to the caller.
            throw;
        }
    }
}
