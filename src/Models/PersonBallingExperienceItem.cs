using System;

namespace ralnelia.Models
{
    /// <summary>
    /// A team or role the player had, with its dates.
    /// </summary>
    public class PersonBallingExperienceItem
    {
        public int Id { get; set; }

        public string UserId { get; set; }

        public string BallingExperienceType { get; set; }

        public string Role { get; set; }

        public DateTime StartDateLocal { get; set; }

        public DateTime EndDateLocal { get; set; }
    }
}
