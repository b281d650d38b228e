/*
 * Handles a hall's table layout: deleting decorations, merging adjacent tables and resetting the
 * layout. A merge checks the chosen tables and inserts a temporary group table. Each member then
 * points to the group through MergedIntoTableId. A reset deletes the temporary tables, clears that
 * pointer on the others and puts their stored default geometry back. The static geometry helpers
 * turn each rotated table into an axis-aligned box. From those boxes they decide whether tables
 * touch and whether a set of tables forms one connected block.
 */
using Common.Helper.Extention;
using Common.Model;
using DbManager.DbOperatons;
using System;
using System.Linq;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Returns true whether or not a decoration matched the ID.
        /// </summary>
        private bool deleteRestaurantHallDecoration(DatabaseEntities db, RestaurantHallDecorationModel model)
        {
            db.RestaurantHallDecorations.Where(w => w.ID == model.ID).DeleteFromQuery();
            return true;
        }

        private Common.Model.RestaurantTableModel[] resetRestaurantHallLayout(DatabaseEntities db, long hallId)
        {
            // The rows are loaded with tracking and edited in place below, then written back one
            // at a time with SingleMerge.
            var allTables = db.RestaurantTables.Where(t => t.HallId == hallId).ToArray();

            // Delete temporary aggregation tables
            var temporaryIds = allTables.Where(t => t.IsTemporary).Select(t => t.ID).ToArray();
            // The open-ticket check comes before any delete, so a refusal leaves the hall
            // unchanged.
            if (temporaryIds.Length > 0)
            {
                // Prevent resetting while a temp table is being served (open document linked to it)
                if (db.Documents.Any(d => d.TableId.HasValue && temporaryIds.Contains(d.TableId.Value) && d.Type == (int)Common.Enum.DocumentType.Ticket && !d.Closed))
                {
                    throw new Exception("Impossibile ripristinare la disposizione: ci sono tavoli aperti che verrebbero rimossi.");
                }

                // Delete temporary tables directly
                foreach (var temp in allTables.Where(t => t.IsTemporary))
                {
                    db.RestaurantTables.Where(w => w.ID == temp.ID).DeleteFromQuery();
                }
            }

            // Restore real tables to their default position and clear merged flag
            foreach (var t in allTables.Where(t => !t.IsTemporary))
            {
                t.MergedIntoTableId = null;
                t.HiddenForService = false;
                // Each default is applied only when stored; a null default keeps the current
                // value.
                if (t.DefaultPosX.HasValue) t.PosX = t.DefaultPosX.Value;
                if (t.DefaultPosY.HasValue) t.PosY = t.DefaultPosY.Value;
                if (t.DefaultWidth.HasValue) t.Width = t.DefaultWidth.Value;
                if (t.DefaultHeight.HasValue) t.Height = t.DefaultHeight.Value;
                if (t.DefaultRotation.HasValue) t.Rotation = t.DefaultRotation.Value;
                if (t.DefaultSeats.HasValue) t.Seats = t.DefaultSeats.Value;
                if (t.DefaultShape.HasValue) t.Shape = t.DefaultShape.Value;
                db.RestaurantTables.SingleMerge(t);
            }

            // Returns the hall's tables as they are after the reset.
            return getRestaurantTables(db, new Common.Model.Filter.RestaurantTablesFilter() { HallId = hallId });
        }

        // Bounding box of a rotated table (returns minX, minY, maxX, maxY)
        // Uses center-based rotation
        private static (double minX, double minY, double maxX, double maxY) getRotatedTableBounds(DbOperatons.RestaurantTables t)
        {
            var cx = t.PosX + t.Width / 2.0;
            var cy = t.PosY + t.Height / 2.0;
            
            // Rotation is in degrees; the absolute values give positive extents for any angle, so
            // 90 and 270 give the same box.
            var rad = t.Rotation * Math.PI / 180.0;
            var cos = Math.Abs(Math.Cos(rad));
            var sin = Math.Abs(Math.Sin(rad));
            
            // Bounding box dimensions after rotation around center
            var halfRotatedW = (t.Width * cos + t.Height * sin) / 2.0;
            var halfRotatedH = (t.Width * sin + t.Height * cos) / 2.0;
            
            // With PosX 0, PosY 0, Width 100, Height 50 and Rotation 90, the centre is (50, 25),
            // the half sizes are 25 and 50, and the box is (25, -25, 75, 75).
            return (cx - halfRotatedW, cy - halfRotatedH, cx + halfRotatedW, cy + halfRotatedH);
        }

        /// <summary>
        /// Two tables are adjacent when their boxes lie within 5 units of each other on both axes
        /// and one edge is within 5 units of the facing edge.
        /// </summary>
        private static bool areTablesAdjacent(DbOperatons.RestaurantTables a, DbOperatons.RestaurantTables b)
        {
            var boundsA = getRotatedTableBounds(a);
            var boundsB = getRotatedTableBounds(b);

            const double snapTolerance = 5.0;
            
            var overlapX = boundsA.minX <= boundsB.maxX + snapTolerance && boundsB.minX <= boundsA.maxX + snapTolerance;
            var overlapY = boundsA.minY <= boundsB.maxY + snapTolerance && boundsB.minY <= boundsA.maxY + snapTolerance;
            if (!overlapX || !overlapY) return false;

            // Boxes that overlap deeply without any edge near a facing edge fail this test: x
            // ranges [0,100] and [50,150] with equal y ranges [0,50] are not adjacent.
            var touchesHorizontal = Math.Abs(boundsA.maxX - boundsB.minX) <= snapTolerance || Math.Abs(boundsB.maxX - boundsA.minX) <= snapTolerance;
            var touchesVertical = Math.Abs(boundsA.maxY - boundsB.minY) <= snapTolerance || Math.Abs(boundsB.maxY - boundsA.minY) <= snapTolerance;
            return touchesHorizontal || touchesVertical;
        }

        /// <summary>
        /// Spreads from the first member, marking any unvisited member adjacent to an already
        /// visited one, and repeats passes until a pass adds none.
        /// </summary>
        private static bool areAllTablesConnected(DbOperatons.RestaurantTables[] members)
        {
            // A single table, or none, never counts as a connected group.
            if (members.Length < 2) return false;

            var visited = new bool[members.Length];
            visited[0] = true;
            var changed = true;

            // For members ordered A, C, B in a chain A-B-C, the first pass marks B and the second
            // marks C, so all are reached.
            while (changed)
            {
                changed = false;
                for (var current = 0; current < members.Length; current++)
                {
                    if (visited[current]) continue;

                    for (var visitedIndex = 0; visitedIndex < members.Length; visitedIndex++)
                    {
                        if (!visited[visitedIndex]) continue;
                        if (current == visitedIndex) continue;
                        if (!areTablesAdjacent(members[current], members[visitedIndex])) continue;

                        visited[current] = true;
                        changed = true;
                        break;
                    }
                }
            }

            return visited.All(v => v);
        }

        /// <summary>
        /// Checks run in a fixed order and each failure throws before anything is written.
        /// </summary>
        private Common.Model.RestaurantTableModel mergeRestaurantTables(DatabaseEntities db, long[] tableIds, Common.Model.RestaurantTableModel groupModel)
        {
            if (tableIds == null || tableIds.Length < 2)
            {
                throw new Exception("Selezionare almeno due tavoli da accorpare.");
            }

            var members = db.RestaurantTables.Where(w => tableIds.Contains(w.ID)).ToArray();
            // Comparing with the distinct count lets repeated IDs through: [5, 5, 7] loads two
            // rows and passes.
            if (members.Length != tableIds.Distinct().Count())
            {
                throw new Exception("Uno o piu' tavoli selezionati non sono stati trovati.");
            }

            if (members.Any(m => m.IsTemporary || m.MergedIntoTableId.HasValue))
            {
                throw new Exception("Uno o piu' tavoli selezionati sono gia' parte di un accorpamento o sono temporanei.");
            }

            if (members.Select(m => m.HallId).Distinct().Count() > 1)
            {
                throw new Exception("I tavoli da accorpare devono appartenere alla stessa sala.");
            }

            // A request such as [5, 5] gets this far with one member and is rejected here, because
            // a single table is never connected.
            if (!areAllTablesConnected(members))
            {
                throw new Exception("I tavoli selezionati devono avere almeno un bordo adiacente.");
            }

            // The group gets its hall, name, description and seats from groupModel, not from the
            // members, and no position or size.
            var group = new DbOperatons.RestaurantTables()
            {
                HallId = groupModel.HallId,
                TableName = groupModel.Table,
                Description = groupModel.Description,
                Seats = groupModel.Seats,
                Enabled = true,
                Status = Common.Enum.RestaurantTableStatus.Available.ToInt(),
                Shape = Common.Enum.TableShape.Rectangular.ToInt(),
                IsTemporary = true,
                CreatedBy = groupModel.UpdateBy,
                CreationDate = groupModel.UpdateDate.Ticks,
                UpdateBy = groupModel.UpdateBy,
                UpdateDate = groupModel.UpdateDate.Ticks
            };
            // The group is inserted first so its generated ID is available for the members'
            // MergedIntoTableId.
            db.RestaurantTables.SingleInsert(group);
            
            foreach (var m in members)
            {
                m.MergedIntoTableId = group.ID;
                db.RestaurantTables.SingleMerge(m);
            }

            return getRestaurantTable(db, group.ID);
        }
    }
}
