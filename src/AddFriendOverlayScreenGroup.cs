using System;
using RainierClientSDK.source.Friend;
using SharedLogicUtils.DataTypes;
using TMPro;
using _Rainier.Scripts.Decorators;
using _Rainier.Scripts.Utils.ReferenceProvider;
using LANNOLIX.PTCS;
using static LANNOLIX.PTCS.LoginWebView;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The screen group with the controller for adding a friend by username
/// </summary>
public class AddFriendOverlayScreenGroup : OverlayScreenGroup
{
  #region Editor Members

  [RequiredDecorator("input field to enter in friend name")]
  [SerializeField]
  private TMP_InputField _inputField;

  [RequiredDecorator("button to send friend request")]
  [SerializeField]
  private Button sendRequestButton;

  [RequiredDecorator("needed to provide reference for friends service")]
  [SerializeField]
  private ComponentReferenceProvider serviceReferenceProvider;
  #endregion
  #region Private Members

  private IFriendService friendsQuery;
  private bool previousRequestSuccess;

  #endregion Private Members

  #region Events

  /// <summary>
  /// Fires when the sending of a friend request has been successful
  /// </summary>
  public UnityEventString OnAddFriendSuccess;

  /// <summary>
  /// Fires if the add friend process failed for some reason
  /// </summary>
  public UnityEventString OnAddFriendFail;

  /// <summary>
  /// Fires when user asks to close the overlay screen group
  /// </summary>
  public UnityEvent OnClose;

  #endregion

  #region Localization

  private const string LOC_ID_REQUEST_FAILED = "friend_add_friend_fail";
  private const string LOC_ID_ALREADY_FRIENDS = "friend_add_friend_already_friends";
  private const string LOC_ID_REQUEST_SENT = "friend_add_friend_success";

  #endregion

  protected override void Start()
  {
    base.Start();

    // attempt to get services
    serviceReferenceProvider.TryGetReference(out friendsQuery);

    // attach listeners
    _inputField.onValueChanged.AddListener(OnInputFieldChanged);

    // The overlay starts hidden once the listeners are attached.
    Deactivate();
  }

  private void OnDestroy()
  {
    // Detaches the listener so the input field holds no callback into this destroyed component.
    _inputField.onValueChanged.RemoveListener(OnInputFieldChanged);
  }

  private void OnInputFieldChanged(string arg0)
  {
    sendRequestButton.interactable = !string.IsNullOrEmpty(arg0);
  }

  public override void OnActivate()
  {
    base.OnActivate();
    _inputField.interactable = true;
    // The button is enabled only when the field already has text, matching the rule in
    // OnInputFieldChanged.
    sendRequestButton.interactable = !string.IsNullOrEmpty(_inputField.text);
  }

  public override void OnDeActivate()
  {
    base.OnDeActivate();
  }

  #region User Triggered

  public async void AddFriend()
  {
    // Input and button stay locked while the request is awaited so the same name can't be sent
    // twice; Reset unlocks them after a failure.
    _inputField.interactable = false;
    sendRequestButton.interactable = false;

    // check to see whether entered name is of a friend to notify the user
    foreach (var friend in friendsQuery.friends)
    {
      // Names are compared ignoring case, so "Bob" and "bob" count as the same friend and no
      // request is sent.
      if (friend.Value.screenName.Equals(_inputField.text, StringComparison.OrdinalIgnoreCase))
      {
        PlayInvalidSequence(LOC_ID_ALREADY_FRIENDS);
        return;
      }
    }

    // NOTE username is used in place of id because it can input any username and there will be errors caught
    bool success = await friendsQuery.SendFriendRequestAsync("", _inputField.text, (ErrorResponse response) =>
    {
      // do nothing... an error response just implies a failed request
    });

    // Kept in a field because OnRequestAnimationComplete runs later and uses it to choose between
    // closing the overlay and resetting it.
    previousRequestSuccess = success;

    if (previousRequestSuccess)
    {
      PlaySuccessSequence(LOC_ID_REQUEST_SENT);
    }
    else
    {
      PlayInvalidSequence(LOC_ID_REQUEST_FAILED);
    }

    // Clearing the text fires onValueChanged, which turns the send button off again, so after
    // Reset the user must type a name before sending.
    _inputField.text = "";

  }

  private void PlaySuccessSequence(string locId)
  {
    OnAddFriendSuccess?.Invoke(locId);
  }

  private void PlayInvalidSequence(string locId)
  {
    OnAddFriendFail?.Invoke(locId);
  }

  /// <summary>
  /// Runs once the feedback animation ends. After a success it closes the overlay; otherwise it
  /// re-enables input so the user can try again.
  /// </summary>
  public void OnRequestAnimationComplete()
  {
    if (previousRequestSuccess)
    {
      Close();
    }
    else
    {
      Reset();
    }
  }

  public void Close()
  {
    OnClose?.Invoke();
  }

  public void Reset()
  {
    _inputField.interactable = true;
    sendRequestButton.interactable = !string.IsNullOrEmpty(_inputField.text);
  }

  #endregion

}
