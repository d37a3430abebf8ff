// Stand-in for the game's text messaging: contacts, conversations holding their messages, replies
// offered to the player and the player's own sendable texts, and the manager that maps ids to chats.
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone.Messages;
using UnityEngine;
using UnityEngine.UI;
using IL = Il2CppSystem.Collections.Generic;
using Object = UnityEngine.Object;

namespace Il2CppScheduleOne.Messaging
{
    /// <summary>
    /// Constructing an MSGConversation registers it under its id in MessagingManager when one
    /// exists, adds it to MessagesApp's static list and has the app build its entry and container.
    /// SendMessage appends to the history and moves the chat to the front of the active list;
    /// another sender's text leaves it unread unless the chat is on screen, and a notification
    /// needs the notify flag, an unviewed chat and a NotificationsManager. The player's picks,
    /// through ResponseChosen or SendableMessage.Send, post a player message through SendMessage
    /// before the callback runs. RefreshUI rebuilds the chat's lines from history and pending
    /// replies. Network flags, contact id and pinned, reply labels and message group and id are
    /// ignored.
    /// </summary>
    public enum EConversationCategory { Supplier }

    public class MessageContactInfo : Il2CppSystem.Object
    {
        public string Name;
        public Sprite Picture;
        public bool KnownByDefault;
        public MessageContactInfo(string name, string id, Sprite picture, bool knownByDefault, bool pinned)
        { Name = name; Picture = picture; KnownByDefault = knownByDefault; }
    }

    public class Message : Il2CppSystem.Object
    {
        public enum ESenderType { Player, Other }
        public string text;
        public ESenderType sender;
        public Message(string text, ESenderType sender, bool endOfGroup = false, int messageId = -1)
        { this.text = text; this.sender = sender; }
    }

    public class Response : Il2CppSystem.Object
    {
        public string text;
        public Il2CppSystem.Action callback;
        public bool disableDefaultResponseBehaviour;
        public Response(string text, string label, Il2CppSystem.Action callback = null, bool disableDefaultResponseBehaviour = false)
        { this.text = text; this.callback = callback; this.disableDefaultResponseBehaviour = disableDefaultResponseBehaviour; }
    }

    public class SendableMessage : Il2CppSystem.Object
    {
        public delegate bool BoolCheck(SendableMessage msg);
        public string Text;
        public MSGConversation conversation;
        public BoolCheck ShouldShowCheck;
        public bool disableDefaultSendBehaviour;
        public Il2CppSystem.Action onSent;
        public SendableMessage(string text, MSGConversation conversation) { Text = text; this.conversation = conversation; }
        public bool ShouldShow() => ShouldShowCheck == null || ShouldShowCheck(this);

        // The player picks this text: it appears as the player's message, then the owner's callback runs.
        public void Send()
        {
            if (!disableDefaultSendBehaviour) conversation.SendMessage(new Message(Text, Message.ESenderType.Player, true), false, true);
            onSent?.Invoke();
        }
    }

    public class MSGConversation : Il2CppSystem.Object
    {
        public string contactName;
        public MessageContactInfo _sender;
        public bool IsKnown, Read = true, EntryVisible;
        public readonly List<Message> messageHistory = new List<Message>();
        public IL.List<Response> currentResponses = new IL.List<Response>();
        public readonly List<SendableMessage> Sendables = new List<SendableMessage>();
        public readonly List<EConversationCategory> Categories = new List<EConversationCategory>();
        public RectTransform entry, container;

        public MSGConversation(MessageContactInfo sender, string id)
        {
            _sender = sender;
            contactName = id;
            IsKnown = sender != null && sender.KnownByDefault;
            if (MessagingManager.InstanceExists) MessagingManager.Instance._senderIdConversationMap[id] = this;
            MessagesApp.Conversations.Add(this);
            if (MessagesApp.InstanceExists) MessagesApp.Instance.CreateUI(this);
            RefreshUI();
        }

        public string DisplayName => IsKnown && _sender != null ? _sender.Name : "Unknown";

        public void SetCategories(IL.List<EConversationCategory> cats)
        {
            Categories.Clear();
            if (cats != null) for (int i = 0; i < cats.Count; i++) Categories.Add(cats[i]);
        }

        public void SetIsKnown(bool known) { IsKnown = known; RefreshUI(); }
        public void SetRead(bool read) { Read = read; RefreshUI(); }

        public void SetEntryVisibility(bool visible)
        {
            EntryVisible = visible;
            if (visible && !MessagesApp.ActiveConversations.Contains(this)) MessagesApp.ActiveConversations.Insert(0, this);
            if (!visible) MessagesApp.ActiveConversations.Remove(this);
            if (entry != null) entry.gameObject.SetActive(visible);
        }

        // A received text makes the chat unread, moves it to the top and, when asked, shows a notification.
        public void SendMessage(Message m, bool notify = true, bool network = true)
        {
            messageHistory.Add(m);
            MessagesApp.ActiveConversations.Remove(this);
            SetEntryVisibility(true);
            if (m.sender == Message.ESenderType.Other)
            {
                bool viewing = MessagesApp.InstanceExists && MessagesApp.Instance.currentConversation == this && MessagesApp.Instance.isOpen;
                Read = viewing;
                if (notify && !viewing && Singleton<NotificationsManager>.InstanceExists)
                    Singleton<NotificationsManager>.Instance.SendNotification(DisplayName, m.text, _sender?.Picture, 5f, true);
            }
            RefreshUI();
        }

        public SendableMessage CreateSendableMessage(string text)
        {
            var s = new SendableMessage(text, this);
            Sendables.Add(s);
            return s;
        }

        public void ShowResponses(IL.List<Response> responses, float showDelay = 0f, bool network = true)
        {
            currentResponses = responses ?? new IL.List<Response>();
            RefreshUI();
        }

        public List<SendableMessage> OfferedSendables()
        {
            var r = new List<SendableMessage>();
            foreach (var s in Sendables) if (s.ShouldShow()) r.Add(s);
            return r;
        }

        // The player picks one of the offered replies: the offer is withdrawn, the text is shown as
        // the player's (unless the reply opts out) and its callback runs.
        public void ResponseChosen(Response r)
        {
            if (r == null || !currentResponses.Contains(r)) return;
            currentResponses = new IL.List<Response>();
            if (!r.disableDefaultResponseBehaviour) SendMessage(new Message(r.text, Message.ESenderType.Player, true), false, true);
            r.callback?.Invoke();
            RefreshUI();
        }

        public void RefreshUI()
        {
            if (entry != null)
            {
                var t = entry.GetComponentInChildren<Text>(true);
                string last = messageHistory.Count > 0 ? messageHistory[messageHistory.Count - 1].text : "";
                if (t != null) t.text = (Read ? "" : "* ") + DisplayName + ": " + last;
            }
            if (container == null) return;
            for (int i = container.childCount - 1; i >= 0; i--) Object.Destroy(container.GetChild(i).gameObject);
            foreach (var m in messageHistory) MessagesApp.NewLine(container, "Message", (m.sender == Message.ESenderType.Player ? "> " : "") + m.text);
            for (int i = 0; i < currentResponses.Count; i++)
            {
                var r = currentResponses[i];
                MessagesApp.NewLine(container, "Response", "[" + r.text + "]").gameObject.AddComponent<Button>().onClick.AddListener(() => ResponseChosen(r));
            }
        }
    }

    public class MessagingManager : NetworkSingleton<MessagingManager>
    {
        public Dictionary<string, MSGConversation> _senderIdConversationMap = new Dictionary<string, MSGConversation>();

        public bool TryGetConversation(string id, ref MSGConversation conversation)
        {
            if (id == null || !_senderIdConversationMap.TryGetValue(id, out var c)) return false;
            conversation = c;
            return true;
        }
    }
}
