/*
 * Maps the local users XML: a users root holding repeated user elements, each with some values
 * stored as attributes and others as child elements, plus a branding element of string colour and
 * logo settings. XmlSerializer reads and writes the file through these element and attribute
 * names, so renaming one changes the format, and files written before the change no longer match.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using LannoVex.Version_Management;

namespace LannoVex
{
    [XmlRoot(ElementName = "users")]
    public class Users
    {
        /// <summary>
        /// Starting with an empty list means a users element without user entries yields an empty
        /// list rather than null, and callers can add users without a null check.
        /// </summary>
        public Users()
        {
            User = new List<User>();

        }

        /// <summary>
        /// Each user is written as a repeated user element directly under users, with no wrapping
        /// container element.
        /// </summary>
        [XmlElement(ElementName = "user")]
        public List<User> User { get; set; }
    }

    [XmlRoot(ElementName = "user")]
    public class User
    {
        [XmlElement(ElementName = "dbName")]
        public string DbName { get; set; }

        [XmlElement(ElementName = "fullname")]
        public string Fullname { get; set; }

        [XmlAttribute(AttributeName = "userName")]
        public string UserName { get; set; }

        /// <summary>
        /// The password is stored as an attribute of the user element, next to userName,
        /// lastActiveInstance, initComplete and BiometricLoginActivated.
        /// </summary>
        [XmlAttribute(AttributeName = "userPW")]
        public string UserPassword { get; set; }

        [XmlElement(ElementName = "instance")]
        public string Instance { get; set; }

        [XmlAttribute(AttributeName = "lastActiveInstance")]
        public bool LastActiveInstance { get; set; }

        [XmlElement(ElementName = "bundleVersion")]
        public int BundleVersion { get; set; }

        [XmlAttribute(AttributeName = "initComplete")]
        public bool InitComplete { get; set; }

        [XmlAttribute(AttributeName = "BiometricLoginActivated")]
        public bool BiometricLoginActivated { get; set; }

        [XmlElement(ElementName = "DbInfo")]
        public string DbInfo { get; set; }

        /// <summary>
        /// Initialized so that a user read without a branding element still has a Branding object.
        /// </summary>
        [XmlElement(ElementName = "branding")]
        public Branding Branding { get; set; } = new Branding();

        /// <summary>
        /// Defaults to an empty string, so a missing InstanceName element reads as empty rather
        /// than null.
        /// </summary>
        [XmlElement(ElementName = "InstanceName")]
        public string InstanceName { get; set; } = "";
    }
    
     /// <summary>
     /// Every branding value is a string, including logo width and height, so reading them involves
     /// no number parsing.
     /// </summary>
     [XmlRoot(ElementName = "branding")]
    public class Branding
    {
        [XmlElement(ElementName = "dbName")]
        public string DbName { get; set; }

        //startmenu targets 
        [XmlElement(ElementName = "startmenu_top_bg_color")]
        public string Startmenu_top_bg_color { get; set; }

        [XmlElement(ElementName = "startmenu_bottom_bg_color")]
        public string Startmenu_bottom_bg_color { get; set; }

        [XmlElement(ElementName = "startmenu_text_color")]
        public string Startmenu_text_color { get; set; }

        [XmlElement(ElementName = "startmenu_field_color")]
        public string Startmenu_field_color { get; set; }

        [XmlElement(ElementName = "startmenu_field_bg_color")]
        public string Startmenu_field_bg_color { get; set; }

        [XmlElement(ElementName = "startmenu_btn_press_bg_color")]
        public string Startmenu_btn_press_bg_color { get; set; }

        [XmlElement(ElementName = "startmenu_btn_press_text_color")]
        public string Startmenu_btn_press_text_color { get; set; }

        [XmlElement(ElementName = "startmenu_btn_hover_bg_color")]
        public string Startmenu_btn_hover_bg_color { get; set; }

        [XmlElement(ElementName = "startmenu_btn_hover_text_color")]
        public string Startmenu_btn_hover_text_color { get; set; }

        [XmlElement(ElementName = "startmenu_logo")]
        public string Startmenu_logo { get; set; }

        [XmlElement(ElementName = "startmenu_logo_width")]
        public string Startmenu_logo_width { get; set; }

        [XmlElement(ElementName = "startmenu_logo_height")]
        public string Startmenu_logo_height { get; set; }
    }
}
