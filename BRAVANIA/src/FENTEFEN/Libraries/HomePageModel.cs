/*
 * State for the home page: which middle section is shown, the sort order, whether multi-selection
 * is on, and a group of three body tabs. The tabs allow at most one selection at a time and supply
 * CSS class names and count labels.
 */
using System;
using System.Collections.Generic;

namespace BRAVANIA.FENTEFEN.Libraries
{
    public class HomePage
    {
        public enum BodyButtonClickType
        {
            Files, Downloads, Queue
        }

        public enum MiddleButtons
        {
            Downloads, Queues, Files, None
        }

        public enum OrderBy
        {
            Date,Size,Progress,Name
        }
        /// <summary>
        /// Starts at None, so no middle section is active until one is chosen.
        /// </summary>
        public MiddleButtons Middle { get; set; } = MiddleButtons.None;
        /// <summary>
        /// Left unset, the order is Date, the enum's first value.
        /// </summary>
        public OrderBy Order { get; set; }
        public bool MultiSelection { get; set; }
        public BodyButtons _BodyButtons = new();
        public bool IsSomeThingNew = false;
    }

    public class BodyButtons
    {
        bool _Files;
        bool _Downloads;
        bool _Queue;

        /// <summary>
        /// Setting a tab true clears the other two, while setting it false clears only this one, so
        /// all three can be false at once but never two true.
        /// </summary>
        public bool Files
        {
            set
            {
                _Files = value;
                if (_Files)
                {
                    _Downloads = false;
                    _Queue = false;
                }
            }
            get { return _Files; }
        }
        /// <summary>
        /// Returns the CSS class for the highlighted tab, or an empty string when the tab is not
        /// selected; the other two Class getters follow the same rule.
        /// </summary>
        public string FilesClass
        {
            get
            {
                if (_Files)
                {
                    return "selected";
                }
                return "";
            }
        }
        public bool Downloads
        {
            set
            {
                _Downloads = value;
                if (_Downloads)
                {
                    _Files = false;
                    _Queue = false;
                }
            }
            get { return _Downloads; }
        }
        public string DownloadsClass
        {
            get
            {
                if (_Downloads)
                {
                    return "selected";
                }
                return "";
            }
        }
        public bool Queue
        {
            set
            {
                _Queue = value;
                if (_Queue)
                {
                    _Downloads = false;
                    _Files = false;
                }
            }
            get { return _Queue; }
        }
        public string QueueClass
        {
            get
            {
                if (_Queue)
                {
                    return "selected";
                }
                return "";
            }
        }
        /// <summary>
        /// The counts are display labels, not numbers, and read No file until they are set.
        /// </summary>
        public string FilesCount { get; set; } = "No file";
        public string DownloadsCount { get; set; } = "No file";
        public string QueueCount { get; set; } = "No file";
    }
}
