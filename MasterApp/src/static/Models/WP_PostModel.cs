/*
 * Holds a post's ID and title and its date in two forms, local and GMT.
 */
using System;

namespace MasterApp.@static.Models
{
    public class WP_PostModel
    {
        public int ID { get; set; }

        public string post_title { get; set; }

        public DateTime post_date { get; set; }

        public DateTime post_date_gmt { get; set; }
    }
}
