/*
 * Group record with code, name, type, send flag, lines and server maps; the only constructor
 * requires a GroupsType, so a group cannot be created without one.
 */
using System;
using System.Collections.Generic;
using Common.Enum;

namespace Common.Model
{
    public class GroupsModel
    {
        public GroupsModel(GroupsType groupsType)
        {
            GroupsType = groupsType;
        }

        public long ID { get; set; }

        public long? ServerID { get; set; }

        public string GroupName { get; set; }

        public string GroupCode { get; set; }

        public GroupsType GroupsType { get; set; }

        public long? NumerationID { get; set; }

        public bool ToSend { get; set; }

        /// <summary>
        /// The constructor does not create this list, so it is null until assigned.
        /// </summary>
        public List<GroupLinesModel> GroupLinesModel { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
