/*
 * Serializable inbox entry shapes: an InboxItemDto carries a title, a category, a read flag and a
 * timestamp, plus a list of InboxContentDto parts, each with an int type, a value and a link.
 */
using System;
using System.Collections.Generic;

namespace Selvoro.Model.Inbox
{
    [Serializable]
    public class InboxItemDto
    {
        public long id;
        public string title;
        public int category;
        public string description;
        public DateTime createdAt;
        public bool isRead;
        public List<InboxContentDto> listItem;
    }

    [Serializable]
    public class InboxContentDto
    {
        public int type;
        public string value;
        public string link;
    }
}
