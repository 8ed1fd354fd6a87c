using System.Collections.Generic;

namespace Alvolia.Manager
{
    /// <summary>
    /// A category of the vault ('Groups' row) and its place in the category tree.
    /// </summary>
    public class Category
    {
        public Category(int id, string name, string tooltip, bool changeable, int parentId)
        {
            Id = id;
            Name = name;
            ParentId = parentId;
            Children = new List<Category>();
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public int ParentId { get; private set; }
        public Category Parent { get; set; }
        public List<Category> Children { get; private set; }
    }
}
