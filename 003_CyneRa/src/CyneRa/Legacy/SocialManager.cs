/*
 * Declares the data types used for notifications. GroupNotification, SelectedNotificationInfo and
 * InAppNotification implement ISearchable, each returning itself as the value and a string key:
 * targetId for group notifications and the numeric id as text for the other two. NotificationType
 * and NotificationGroupMetaInfo are serializable display settings that pair a name with icon,
 * colour and size data. GroupNotification also reports through IsZip whether param2 ends in zip.
 */
using System;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using System.Globalization;
using CyneRa;
using Newtonsoft.Json.Converters;
using UnityEngine;
using DarkTonic.MasterAudio;
using SmartLocalization;
using UnityWebRequest = UnityEngine.Networking.UnityWebRequest;
using Debug = UnityEngine.Debug;
using Custom.Tool;

namespace CyneRa.Legacy
{
    [Serializable]
    public class GroupNotification : ISearchable
    {
        public int id;
        public string groupType;
        public string targetId;
        public string param1;
        public string param2;
        public int count;
        public int value;
        public int groupNum;
        public int points;
        public int tokens;
        public bool read;
        public bool downloading;
        public DateTime updatedAt;

        /// <summary>
        /// The key is targetId, not id, so two group notifications with the same target share one
        /// search key.
        /// </summary>
        public string GetId()
        {
            return targetId;
        }

        public object GetValue()
        {
            return this;
        }

        /// <summary>
        /// IsZip throws when param2 is null. Since only the end is checked, "file.ZIP" gives true
        /// and "zipfile" gives false.
        /// </summary>
        public bool IsZip
        {
            // The comparison is ordinal, so the casing rules do not depend on the device
            // locale.
            get { return param2.EndsWith("zip", StringComparison.OrdinalIgnoreCase); }
        }
    }

    public class SelectedNotificationInfo : ISearchable
    {
        public string text;
        public bool showAuthorPic;
        public bool showFollow;
        public string pictureUrl;
        public string targetUid;
        public int id;
        public int userId;
        public bool underline;
        public bool showImage;
        public bool rootComent;
        public int myValue;
        public bool showGoButton;
        public DateTime createdAt;

        public string GetId()
        {
            // The numeric id is turned into text for the key, so 42 becomes "42".
            return id.ToString();
        }

        public object GetValue()
        {
            return this;
        }
    }

    [Serializable]
    public class NotificationType
    {
        public string typeName = "";
        public string iconName = "";
        public Color iconColor;
    }



    [Serializable]
    public class NotificationGroupMetaInfo
    {
        public string name;
        public string iconName;
        public Color backgroundColour;
        public Vector2 iconSize;
        public string labelKey;
    }

    public class InAppNotification : ISearchable
    {
        public int id;
        public string type;
        public string text;

        /// <summary>
        /// Several string fields here start empty rather than null, so reading them on an object
        /// built without data returns an empty string.
        /// </summary>
        public string url = "";
        public string target_uid;
        public string location = "";
        public string question = "";
        /// <summary>
        /// creatorId and targetId default to -1, which keeps an unset value apart from a real id of
        /// 0.
        /// </summary>
        public int creatorId = -1;
        public bool custom_icon;
        public string messageTitle;
        public string message;
        public int tokens;
        public string name = "";
        public bool isLocalized;
        public string pictureName;
        public bool chatbotResponse;
        public string language = "";
        public int groupNum;
        public string textArgument;
        public string msgArgument;
        public string msgArgument2;
        public int targetId = -1;
        public bool hasPoints;
        public int pointsValue;
        public DateTime createdAt;
        public int ab_key;

        public string GetId()
        {
            return id.ToString();
        }

        public object GetValue()
        {
            return this;
        }
    }
}
