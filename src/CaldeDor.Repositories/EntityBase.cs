/*
 * Base entity with a publicly settable ID and audit stamps that only derived classes can set.
 */
using System;

namespace CaldeDor.Repositories
{
    public class EntityBase
    {
        public Guid ID { get; set; }

        public DateTime CreatedDate { get; protected set; }

        public Guid CreatedBy { get; protected set; }

        public DateTime LastSavedDate { get; protected set; }

        public Guid LastSavedBy { get; protected set; }
    }
}
