/*
 * Maps one member of a group: each row belongs to exactly one Groups row through the required
 * GroupsID and names its member through one of several nullable keys. InverseProperty pairs this
 * navigation with Groups.GroupLines so the two form one relationship.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class GroupLines
    {
        [Key]
        public long ID { get; set; }
        public long GroupsID { get; set; }
        /// <summary>
        /// Every member reference is nullable and independent, so nothing here forces exactly one
        /// of them to be set.
        /// </summary>
        public long? ItemID { get; set; }
        public long? CustomerID { get; set; }
        public long? SupplierID { get; set; }
        public long? DepartmentID { get; set; }
        public long? IngredientID { get; set; }

        [ForeignKey("GroupsID")]
        [InverseProperty("GroupLines")]
        public virtual Groups Groups { get; set; }

        [ForeignKey("ItemID")]
        public virtual Items Items { get; set; }

        [ForeignKey("CustomerID")]
        public virtual Customers Customers { get; set; }

        [ForeignKey("SupplierID")]
        public virtual Suppliers Suppliers { get; set; }

        [ForeignKey("DepartmentID")]
        public virtual Departments Departments { get; set; }

        [ForeignKey("IngredientID")]
        public virtual RestaurantIngredients RestaurantIngredients { get; set; }
    }
}
