/*
 * Plain data classes that System.Text.Json fills from the JSON answers of the feed server and of
 * Parse in Services. Every member is a public field, which is why Services sets IncludeFields. A
 * JSON value must match its field's type: with the options Services uses, a number sent for a
 * string field, or text sent for a numeric field, makes deserialization throw.
 */
using System.Collections.Generic;

namespace LorveTec.Core
{
    // Items of the feed server's JSON answers; field names are the JSON names.
    public class News
    {
        public string identifier;
        public string title;
        public string description;
        public string published; // Unix seconds
        public string author;
        public string author_avatar;
        public string image;
        public string image_type;
        /// <summary>
        /// pic_r is read as a double and pic_w and pic_h as ints, so they must arrive as JSON
        /// numbers. The w and h of the other item classes are strings and must arrive as JSON
        /// strings.
        /// </summary>
        public double pic_r;
        public int pic_w;
        public int pic_h;
        public string socialobject_id;
        public string external_link;
    }

    /// <summary>
    /// created_at holds date text rather than Unix seconds, so it cannot go to TimestampHelper's
    /// string overload, whose double.Parse would throw on it.
    /// </summary>
    public class Tweet
    {
        public string identifier;
        public string name;
        public string screen_name;
        public string text;
        public string created_at; // "Sun Oct 25 17:39:21 +0000 2015"
        public string profile_image_url;
        public string image;
        public string w;
        public string h;
        public string socialobject_id;
    }

    public class Instagram
    {
        public string id;
        public string name;
        public string message;
        public string created_time; // Unix seconds
        public string avatar;
        public string picture;
        public string w;
        public string h;
        public string link;
        public string socialobject_id;
    }

    public class Facebook
    {
        public string id;
        public string name;
        public string message;
        public string created_time; // Unix seconds
        public string avatar;
        public string picture;
        public string w;
        public string h;
        public string link;
        public string socialobject_id;
    }

    public class Video
    {
        public string id;
        public string title;
        public string content;
        public string updated; // Unix seconds
        public string avatar;
        public string image;
        public string w;
        public string h;
        public string link;
        public string socialobject_id;
    }

    public class Group
    {
        public string id;
        public string name;
    }

    public class SocialObject
    {
        public string id;
        public string name;
        public string avatar;
    }

    // Answer of Parse's GET classes/AppData.
    public class AppData
    {
        /// <summary>
        /// results stays null when the answer has no results member, and GetCampain returns it as
        /// deserialized.
        /// </summary>
        public List<AppDataItem> results;
    }

    public class AppDataItem
    {
        public string dailyCampaignTitle;
        public string dailyCampaignURL;
    }
}
