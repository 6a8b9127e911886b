// Stand-in for the enumerations of Microsoft.SharePoint that the project names, formats or parses.
using System;

namespace Microsoft.SharePoint
{
    public enum SPBaseType { UnspecifiedBaseType = -1, GenericList = 0, DocumentLibrary = 1, DiscussionBoard = 3, Survey = 4, Issue = 5 }

    public enum SPListTemplateType
    {
        InvalidType = -1, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103, Announcements = 104, Contacts = 105,
        Events = 106, Tasks = 107, DiscussionBoard = 108, PictureLibrary = 109, XMLForm = 115, MasterPageCatalog = 116, WebPageLibrary = 119, IssueTracking = 1100
    }

    public enum SPFieldType
    {
        Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL, Computed, Threading, Guid,
        MultiChoice, GridChoice, Calculated, File, Attachments, User, Recurrence, CrossProjectLink, ModStat, Error, ContentTypeId,
        PageSeparator, ThreadIndex, WorkflowStatus, AllDayEvent, WorkflowEventType
    }

    public enum SPEventReceiverType
    {
        InvalidReceiver = -1, ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3, ItemCheckingIn = 4, ItemCheckingOut = 5, ItemUncheckingOut = 6,
        ItemAttachmentAdding = 7, ItemAttachmentDeleting = 8, ItemFileMoving = 9, FieldAdding = 101, FieldUpdating = 102, FieldDeleting = 103,
        SiteDeleting = 201, WebDeleting = 202, WebMoving = 203, ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003, ItemCheckedIn = 10004,
        ItemCheckedOut = 10005, ItemUncheckedOut = 10006, ItemAttachmentAdded = 10007, ItemAttachmentDeleted = 10008, ItemFileMoved = 10009,
        ItemFileConverted = 10010, FieldAdded = 10101, FieldUpdated = 10102, FieldDeleted = 10103, SiteDeleted = 10201, WebDeleted = 10202,
        WebMoved = 10203, EmailReceived = 20000, ContextEvent = 32766
    }

    public enum SPCustomizedPageStatus { None, Uncustomized, Customized }
    public enum DraftVisibilityType { Reader = 0, Author = 1, Approver = 2 }
    public enum PAGETYPE { PAGE_INVALID = -1, PAGE_DEFAULTVIEW = 0, PAGE_NORMALVIEW = 1, PAGE_DIALOGVIEW = 2, PAGE_VIEW = 3, PAGE_DISPLAYFORM = 4, PAGE_EDITFORM = 6, PAGE_NEWFORM = 8 }
    public enum SPAlertFrequency { Immediate, Daily, Weekly }
    public enum SPAlertStatus { On, Off, Error }
    public enum SPAlertType { Item, List, Custom }
    public enum SPEventType { Add = 1, Modify = 2, Delete = 4, Discussion = 4080, All = -1 }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0, ViewListItems = 1, AddListItems = 2, EditListItems = 4, DeleteListItems = 8, ApproveItems = 16, OpenItems = 32,
        /// <summary>
        /// FullMask sets every bit here (ulong.MaxValue), unlike SharePoint, where FullMask is
        /// 0x7FFFFFFFFFFFFFFF with the top bit clear, so the two values do not compare equal.
        /// </summary>
        ViewVersions = 64, DeleteVersions = 128, ManageLists = 2048, ViewPages = 131072, Open = 65536, ManageWeb = 1073741824, FullMask = ulong.MaxValue
    }

    public enum SPRoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor }
    public enum SPChoiceFormatType { Dropdown, RadioButtons }
    public enum SPDateTimeFieldFormatType { DateOnly, DateTime }
    public enum SPNumberFormatTypes { Automatic = -1, NoDecimal = 0, OneDecimal = 1, TwoDecimals = 2, ThreeDecimals = 3, FourDecimals = 4, FiveDecimals = 5 }
    public enum SPRichTextMode { Compatible, FullHtml, HtmlAsXml, ThemeHtml }
    public enum SPUrlFieldFormatType { Hyperlink, Image }
    public enum SPFieldUserSelectionMode { PeopleOnly, PeopleAndGroups }
    public enum SPFileLevel { Published = 1, Draft = 2, Checkout = 255 }
    public enum SPFileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }
    public enum SPQueryThrottleOption { Default, Override, Strict }
}
