using System;
using System.Collections.Generic;
using System.Linq;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core.HelperModels
{
    /// <summary>
    /// One location (unit) of a location filter. SubLocationIds holds the location's own Id and
    /// those of every location below it, so filtering by a location takes in its sub-locations.
    /// </summary>
    public class LocationVM
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public List<Guid> SubLocationIds { get; set; } = new List<Guid>();

        /// <summary>
        /// The name indented by its depth in the tree.
        /// </summary>
        public string IndentName => new string(' ', Level * 4) + Name;

        /// <summary>
        /// Orders the locations as a tree: each top-level location (no parent, or a parent not in
        /// the list) followed by its sub-locations, siblings sorted by name.
        /// </summary>
        public static List<LocationVM> BuildLocationTree(IEnumerable<LocationModel> locations)
        {
            var result = new List<LocationVM>();
            if (locations == null)
                return result;

            var all = locations.GroupBy(l => l.Id).Select(g => g.First()).ToList();
            var ids = new HashSet<Guid>(all.Select(l => l.Id));
            var children = all.ToLookup(l => l.ParentLocationId.HasValue && ids.Contains(l.ParentLocationId.Value) ? l.ParentLocationId : null);

            foreach (var root in children[null].OrderBy(l => l.Name))
                AddLocation(root, 0, children, result, new HashSet<Guid>());
            return result;
        }

        static List<Guid> AddLocation(LocationModel location, int level, ILookup<Guid?, LocationModel> children, List<LocationVM> result, HashSet<Guid> visited)
        {
            var vm = new LocationVM { Id = location.Id, Name = location.Name, Level = level };
            vm.SubLocationIds.Add(location.Id);
            result.Add(vm);
            visited.Add(location.Id);

            foreach (var child in children[location.Id].OrderBy(l => l.Name))
            {
                // A parent loop in the data would otherwise never end.
                if (!visited.Contains(child.Id))
                    vm.SubLocationIds.AddRange(AddLocation(child, level + 1, children, result, visited));
            }
            return vm.SubLocationIds;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
