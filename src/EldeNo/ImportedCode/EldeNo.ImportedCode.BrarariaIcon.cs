/*
 * Maps an icon name onto a fixed set of built-in icon names before building the base Icon. Names
 * are normalized by turning hyphens into underscores and lowercasing. A normalized name found in
 * the built-in list passes through, and anything else becomes custom_icon. The constructor passes
 * the validated name, size, color and the active icon set's name as category to Icon, then stores
 * the normalized requested name, so a custom icon still records what was asked for.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using EldeNo.ComplexDataTypes;
using EldeNo.IconSetManagement;

namespace EldeNo.ImportedCode
{
    public class BrarariaIcon : Icon
    {

        /// <summary>
        /// Each value is already in the lowercase, underscore form that NormalizeIconName produces,
        /// so normalized input can match by plain string equality.
        /// </summary>
        public const string ico_assist = "assist";
        public const string ico_actions = "actions";
        public const string ico_file_add = "file_add";
        public const string ico_application_form = "application_form";
        public const string ico_arrow_down = "arrow_down";
        public const string ico_arrow_left = "arrow_left";
        public const string ico_arrow_right = "arrow_right";
        public const string ico_arrow_up = "arrow_up";
        public const string ico_attachment = "attachment";
        public const string ico_barcode = "barcode";
        public const string ico_bill = "bill";
        public const string ico_book = "book";
        public const string ico_calculator = "calculator";
        public const string ico_calendar = "calendar";
        public const string ico_camera = "camera";
        public const string ico_car = "car";
        public const string ico_cardwindow = "cardwindow";
        public const string ico_cart = "cart";
        public const string ico_chart_bar = "chart_bar";
        public const string ico_chart_pie = "chart_pie";
        public const string ico_checkbox_checked = "checkbox_checked";
        public const string ico_checkbox_unchecked = "checkbox_unchecked";
        public const string ico_checklist = "checklist";
        public const string ico_comment = "comment";
        public const string ico_copy = "copy";
        public const string ico_deleterec = "deleterec";
        public const string ico_delivery_time = "delivery_time";
        public const string ico_discount = "discount";
        public const string ico_document_download = "document_download";
        public const string ico_document = "document";
        public const string ico_download = "download";
        public const string ico_favorite = "favorite";
        public const string ico_filter = "filter";
        public const string ico_fork_truck = "fork_truck";
        public const string ico_help = "help";
        public const string ico_home = "home";
        public const string ico_image_add = "image_add";
        public const string ico_images = "images";
        public const string ico_indicator_0 = "indicator_0";
        public const string ico_indicator_1 = "indicator_1";
        public const string ico_indicator_2 = "indicator_2";
        public const string ico_indicator_3 = "indicator_3";
        public const string ico_link = "link";
        public const string ico_listwindow = "listwindow";
        public const string ico_lock = "lock";
        public const string ico_logout = "logout";
        public const string ico_mail_open = "mail_open";
        public const string ico_mail = "mail";
        public const string ico_map = "map";
        public const string ico_minus = "minus";
        public const string ico_mobile = "mobile";
        public const string ico_money_cards = "money_cards";
        public const string ico_money_coins = "money_coins";
        public const string ico_music = "music";
        public const string ico_new = "new";
        public const string ico_no = "no";
        public const string ico_note = "note";
        public const string ico_off = "off";
        public const string ico_office_excel = "office_excel";
        public const string ico_office_powerpoint = "office_powerpoint";
        public const string ico_office_word = "office_word";
        public const string ico_organization = "organization";
        public const string ico_package = "package";
        public const string ico_paint_brush = "paint_brush";
        public const string ico_paper = "paper";
        public const string ico_pause = "pause";
        public const string ico_pdf = "pdf";
        public const string ico_pencil = "pencil";
        public const string ico_people = "people";
        public const string ico_phone = "phone";
        public const string ico_pickup = "pickup";
        public const string ico_picture = "picture";
        public const string ico_plane = "plane";
        public const string ico_planner = "planner";
        public const string ico_printer = "printer";
        public const string ico_qrcode = "qrcode";
        public const string ico_reload = "reload";
        public const string ico_save = "save";
        public const string ico_screw = "screw";
        public const string ico_screwdriver = "screwdriver";
        public const string ico_search = "search";
        public const string ico_settings = "settings";
        public const string ico_setup = "setup";
        public const string ico_stop = "stop";
        public const string ico_sync = "sync";
        public const string ico_tag = "tag";
        public const string ico_today = "today";
        public const string ico_truck = "truck";
        public const string ico_unlock = "unlock";
        public const string ico_unzip = "unzip";
        public const string ico_upload = "upload";
        public const string ico_user_add = "user_add";
        public const string ico_user_delete = "user_delete";
        public const string ico_user = "user";
        public const string ico_video = "video";

        public const string ico_worker = "worker";
        public const string ico_workers = "workers";
        public const string ico_yes = "yes";
        public const string ico_zoom_in = "zoom_in";
        public const string ico_zoom_out = "zoom_out";

        public const string ico_biometric = "biometric";

        /// <summary>
        /// ValidateIcon returns this for any name outside its lookup array. Every other constant
        /// here is in that array, so a new constant must be added there too or it will be treated
        /// as custom.
        /// </summary>
        public const string custom_icon = "custom_icon";

        public const string ico_sort = "sort";

        public const string ico_more = "more";

        public const string ico_undo = "undo";

        /// <summary>
        /// ValidateIcon runs in the base call, before the body. IconName gets the validated name
        /// and OriginalIconName the normalized input. For example, "Arrow-Down" gives arrow_down
        /// for both, while "My-Logo" gives custom_icon and my_logo. The category is read from the
        /// active icon set once, at construction.
        /// </summary>
        public BrarariaIcon(string iconName, int sizePx, BrarariaColor color) : base(ValidateIcon(iconName), sizePx, color, IconSetManager.Instance.ActiveIconSet.ToString())
        {
            OriginalIconName = NormalizeIconName(iconName);
        }

        /// <summary>
        /// Rebuilds the lookup array on every call and scans it linearly. It returns the matching
        /// constant rather than the caller's string.
        /// </summary>
        public static string ValidateIcon(string iconName)
        {
            var icons = new[]
            {
                ico_actions, ico_file_add, ico_application_form, ico_arrow_down, ico_arrow_left, ico_arrow_right,
                ico_arrow_up,
                ico_assist, ico_attachment, ico_barcode, ico_bill, ico_book, ico_calculator, ico_calendar, ico_camera,
                ico_car, ico_cardwindow,
                ico_cart, ico_chart_bar, ico_chart_pie, ico_checkbox_checked, ico_checkbox_unchecked, ico_checklist,
                ico_comment, ico_copy, ico_deleterec, ico_delivery_time,
                ico_discount, ico_document, ico_document_download, ico_download, ico_favorite, ico_filter,
                ico_fork_truck, ico_help, ico_home, ico_image_add, ico_images,
                ico_indicator_0, ico_indicator_1, ico_indicator_2, ico_indicator_3, ico_link, ico_listwindow, ico_lock,
                ico_logout, ico_mail, ico_mail_open,
                ico_map, ico_minus, ico_mobile, ico_money_cards, ico_money_coins, ico_music, ico_new, ico_no, ico_note,
                ico_off, ico_office_excel,
                ico_office_powerpoint, ico_office_word, ico_organization, ico_package, ico_paint_brush, ico_paper,
                ico_pause, ico_pdf, ico_pencil,
                ico_people, ico_phone, ico_pickup, ico_picture, ico_plane, ico_planner, ico_printer, ico_qrcode,
                ico_reload, ico_save, ico_screw,
                ico_screwdriver, ico_search, ico_settings, ico_setup, ico_stop, ico_sync, ico_tag, ico_today,
                ico_truck, ico_unlock, ico_unzip,
                ico_upload, ico_user, ico_user_add, ico_user_delete, ico_video, ico_worker, ico_workers, ico_yes,
                ico_zoom_in, ico_zoom_out, ico_sort, ico_more, ico_undo, ico_biometric
            };

            // Normalizing first lets "ZOOM-IN" match zoom_in. A null name throws here.
            iconName = NormalizeIconName(iconName);
            foreach (string icon in icons)
            {
                if (iconName == icon) return icon;
            }

            return custom_icon;
        }

        /// <summary>
        /// Only hyphens are replaced; spaces and other characters stay, so "zoom in" does not match
        /// zoom_in. ToLower follows the current culture's casing rules.
        /// </summary>
        public static string NormalizeIconName(string iconName)
        {
            return iconName.Replace('-', '_').ToLower();
        }
    }
}
