using System;
using Newtonsoft.Json;

namespace Selvoro.Model
{
    /// <summary>
    /// Name is an int key into the display name table, not text; Amount is typed as a DateTime
    /// despite its name.
    /// </summary>
    [Serializable]
    public class Task
    {
        /// <summary>شناسه ردیف در جدول.</summary>
        public int Id;

        /// <summary>نام/کلید displayNamesTable برای نمایش.</summary>
        public int? Name;

        public int? IdMainUnit;

        public DateTime? Amount;
    }
}
