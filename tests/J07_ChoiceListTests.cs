/*
 * Tests ChoiceTable, a list of ID and name choices kept in a table in the cenUsers store and
 * registered by source table name in tblDtsFieldValueTables. Most tests use the Colours helper,
 * which creates and registers tblColours with Red, Green and Blue as IDs 1 to 3, then loads a
 * second ChoiceTable from the same definition. The tests cover adding choices with duplicate
 * checks and ID and CustomID numbering, lookups by ID, name, alias and custom ID, updating and
 * removing choices, and registration. They also check loading a table by name or through a Field,
 * dependent values and import timestamps.
 */
using System;
using System.Linq;
using Xunit;

namespace CyneZo.Tests
{
    public class J07_ChoiceListTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly VNDataStoreCollection _stores;
        private readonly VNDataStore _users;

        /// <summary>
        /// The values are not consecutive, and one name contains an underscore; these are what the
        /// enum-based choice tests check.
        /// </summary>
        public enum Size { Any = 0, Extra_Small = 3, Large = 7 }

        public J07_ChoiceListTests()
        {
            _stores = _server.Stores();
            _users = _stores.Get(VNDataStore.DataStoreType.cenUsers);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// The definition is registered first, and a separate ChoiceTable is then built from it, so
        /// tests work on an instance that did not do the creating.
        /// </summary>
        private ChoiceTable Colours(bool customOrder = false)
        {
            var def = new ChoiceTableDef { ID = 4, SourceTableName = "tblColours", Caption = "Colours", CustomOrder = customOrder, DefaultChoices = new[] { "Red", "Green", "Blue" } };
            ChoiceTable.CreateAndRegister(def, _stores);
            return new ChoiceTable(def, _stores);
        }

        private int Registrations(string table)
        {
            // Counts the registration rows for one source table, to show that registering does not
            // add duplicates.
            return (int)_users.ExecuteScalar("SELECT COUNT(*) FROM [tblDtsFieldValueTables] WHERE [tSourceTableName] = '" + table + "'");
        }

        [Fact]
        public void CreatesRegistersAndListsAChoiceTable()
        {
            var def = new ChoiceTableDef { SourceTableName = "tblColours", DefaultChoices = new[] { "Red", "Green", "Blue" } };
            var colours = ChoiceTable.CreateAndRegister(def, _stores);
            // By default the choices are sorted by name. The default choices got IDs 1 to 3 in the
            // order given, so the next added choice takes ID 4.
            Assert.Equal(new[] { "Blue", "Green", "Red" }, colours.GetChoices(0).Select(c => c.Name));
            Assert.Equal(4, colours.AddChoiceToDB("Yellow"));
            Assert.Equal("Yellow", colours.GetName(4));
            Assert.Equal(1, Registrations("tblColours"));
        }

        [Fact]
        public void CustomOrderSortsByChoiceIDAndEnumsGiveTheirValues()
        {
            var colours = Colours(true);
            // With CustomOrder set, the list follows ID order. An argument of 2 cuts the list to
            // Red and Green, while 0 returns all three.
            Assert.Equal(new[] { "Red", "Green", "Blue" }, colours.GetChoices(0).Select(c => c.Name));
            Assert.Equal(new[] { "Red", "Green" }, colours.GetChoices(2).Select(c => c.Name));

            var sizes = ChoiceTable.CreateAndRegister(new ChoiceTableDef { SourceTableName = "tblSizes", DefaultChoicesEnum = typeof(Size) }, _stores);
            // Enum members keep their numeric values as IDs, and an underscore in a member name
            // becomes a space.
            Assert.Equal("Extra Small", sizes.GetName(3));
            Assert.Equal(7, sizes.GetID("Large"));
            Assert.Equal(0, sizes.GetID("Any"));
            sizes.UpdateFromEnum(typeof(Size));
            // Updating from the same enum adds no duplicates, so the count stays 3.
            Assert.Equal(3, sizes.GetChoices(0).Count);
            Assert.Equal("Large", ChoiceTable.ConvertEnumToName(Size.Large));
        }

        [Fact]
        public void AddingChecksNamesAndIDs()
        {
            var colours = Colours();
            // Surrounding spaces are not enough to make a new name: " Red " is refused with
            // Take_Next_ID and the count stays 3.
            Assert.Equal(ChoiceTable.Take_Next_ID, colours.AddChoiceToDB(" Red "));
            Assert.Equal(3, colours.GetChoices(0).Count);
            // Adding a value whose ID is already taken returns true but leaves Green as the name
            // for ID 2.
            Assert.True(colours.AddChoiceToDB(new ChoiceValue { ID = 2, Name = "Other" }));
            Assert.Equal("Green", colours.GetName(2));
            Assert.True(colours.AddChoiceToDB(new ChoiceValue { ID = 10, Name = "Ten", CustomID = 50 }));
            Assert.Equal(50, colours.GetChoice(10).CustomID);
            // The automatic values continue from the highest used: after ID 10 with CustomID 50,
            // "Eleven" gets ID 11 and CustomID 51.
            Assert.Equal(11, colours.AddChoiceToDB("Eleven"));
            Assert.Equal(51, colours.GetChoice("Eleven").CustomID);
            Assert.Equal(12, colours.AddChoiceToDB("Açaí Bowl"));
            // Accented names are stored, and a copy that differs only in case is refused.
            Assert.Equal(ChoiceTable.Take_Next_ID, colours.AddChoiceToDB("açaí bowl"));
            // A ChoiceTable built with no definition cannot add a choice and returns false.
            Assert.False(new ChoiceTable().AddChoiceToDB(new ChoiceValue { Name = "x" }));
        }

        [Fact]
        public void LooksUpUpdatesAndRemovesChoices()
        {
            var colours = Colours();
            Assert.Equal(2, colours.GetID("Green"));
            Assert.Equal(ChoiceTable.ID_NotFound, colours.GetID("Purple"));
            // An empty name is not found, and a missing ID yields an empty name.
            Assert.Equal(ChoiceTable.ID_NotFound, colours.GetID(""));
            Assert.True(colours.ValueExists(3) && colours.ValueExists("Blue"));
            Assert.False(colours.ValueExists(9) || colours.ValueExists("Purple"));
            Assert.Equal("", colours.GetName(9));

            bool isID;
            // A numeric string that matches an ID is valid with isID true; a matching name is
            // valid with isID false.
            Assert.True(colours.IsValidValue("2", out isID) && isID);
            Assert.True(colours.IsValidValue("Blue", out isID) && !isID);
            Assert.False(colours.IsValidValue("Purple", out isID));
            // 42 matches no choice ID, so the value is invalid.
            Assert.False(colours.IsValidValue(42, out isID));

            Assert.True(colours.UpdateChoice(1, "Crimson"));
            // A fresh instance loaded by name sees the rename, which shows that UpdateChoice
            // writes to the database.
            Assert.Equal(1, new ChoiceTable("tblColours", VNDataStore.DataStoreType.cenUsers, _stores).GetID("Crimson"));
            // Updating an ID that does not exist still returns true.
            Assert.True(colours.UpdateChoice(99, "None"));

            colours.RemoveChoice(3);
            // Blue (ID 3) is gone, and the remaining names sort to Crimson, Green.
            Assert.Equal(new[] { "Crimson", "Green" }, colours.GetChoices(0).Select(c => c.Name));
        }

        [Fact]
        public void RegisterInDBInsertsOnceThenUpdates()
        {
            var colours = Colours();
            colours.Caption = "Paint";
            colours.FilterProject = 5;
            // Colours already registered the table once. Registering again updates the existing
            // row, so the count stays 1 and the caption becomes Paint.
            colours.RegisterInDB(_users);
            Assert.Equal(1, Registrations("tblColours"));
            Assert.Equal("Paint", _users.ExecuteScalar("SELECT [tCaption] FROM [tblDtsFieldValueTables] WHERE [tSourceTableName] = 'tblColours'"));

            // The stored list type, layout and filter project replace the FilterProject of 5 set
            // above, as the loaded copy shows with 8 and 2.
            colours.SetListType(ChoiceTable.Type.Short_Static_MCol, 8, 2);
            // Empty ID and name field settings on the Field still load the registered table and
            // its choices.
            var loaded = new ChoiceTable(new Field(_stores) { ChoiceTable = "tblColours", ChoiceTable_DSType = VNDataStore.DataStoreType.cenUsers, ChoiceTable_IDField = "", ChoiceTable_NameField = "", ChoiceTable_Where = "" }, _stores);
            Assert.Equal((ChoiceTable.Type.Short_Static_MCol, 8, 2), (loaded.ListType, loaded.Layout, loaded.FilterProject));
            Assert.Equal(new[] { "Blue", "Green", "Red" }, loaded.GetChoices(0).Select(c => c.Name));
        }

        [Fact]
        public void LoadingConstructorsReadTheDefinition()
        {
            Colours();
            var byName = new ChoiceTable("tblColours", VNDataStore.DataStoreType.cenUsers, _stores);
            // Loading by name without a list type gives Unknown, a FilterProject of -1, and the
            // default nID and tName columns.
            Assert.Equal((ChoiceTable.Type.Unknown, -1, "nID", "tName"), (byName.ListType, byName.FilterProject, byName.IDField, byName.NameField));
            // The store is the same cenUsers instance that the collection holds, not a copy.
            Assert.Same(_users, byName.ChoicesDataStore);

            var field = new Field(_stores)
            {
                ChoiceTable = "tblColours", ChoiceTable_DSType = VNDataStore.DataStoreType.cenUsers,
                ChoiceTable_IDField = "nChoiceID", ChoiceTable_NameField = "", ChoiceTable_Where = "nID < 3"
            };
            var fromField = new ChoiceTable(field, _stores);
            // The explicit ID column and the where text come from the Field, while the empty name
            // column falls back to tName.
            Assert.Equal(("tblColours", "nChoiceID", "tName", "nID < 3"), (fromField.SourceTableName, fromField.IDField, fromField.NameField, fromField.Where));

            // These two cenDef table names get fixed list types: tblDtsFields is Long_Dynamic_MCol
            // and tblSLA is Short_Dynamic_1Col.
            var special = new ChoiceTable(new Field(_stores) { ChoiceTable = "tblDtsFields", ChoiceTable_DSType = VNDataStore.DataStoreType.cenDef, ChoiceTable_IDField = "", ChoiceTable_NameField = "", ChoiceTable_Where = "" }, _stores);
            Assert.Equal(ChoiceTable.Type.Long_Dynamic_MCol, special.ListType);
            var sla = new ChoiceTable(new Field(_stores) { ChoiceTable = "tblSLA", ChoiceTable_DSType = VNDataStore.DataStoreType.cenDef, ChoiceTable_IDField = "", ChoiceTable_NameField = "", ChoiceTable_Where = "" }, _stores);
            Assert.Equal(ChoiceTable.Type.Short_Dynamic_1Col, sla.ListType);
            // A table name that is neither registered nor given a fixed type leaves
            // SourceTableName null.
            Assert.Null(new ChoiceTable(new Field(_stores) { ChoiceTable = "tblNone", ChoiceTable_DSType = VNDataStore.DataStoreType.cenDef }, _stores).SourceTableName);

            var unset = new Field(_stores);
            // SetChoiceTable fills a blank Field from a definition, which is enough to load the
            // registered choices.
            unset.SetChoiceTable(new ChoiceTableDef { SourceTableName = "tblColours" });
            Assert.Equal(new[] { "Blue", "Green", "Red" }, new ChoiceTable(unset, _stores).GetChoices(0).Select(c => c.Name));
        }

        [Fact]
        public void FindsNamesThroughAliasColumns()
        {
            var colours = Colours();
            // Both column name forms count as alias columns: Alias_1 and Import_Alias_0.
            colours.Table.AddField("Alias_1", DataType.Text, 50);
            colours.Table.AddField("Import_Alias_0", DataType.Text, 50);
            _users.ExecuteNonQuery("UPDATE [tblColours] SET [Alias_1] = 'Scarlet' WHERE [nID] = 1; UPDATE [tblColours] SET [Import_Alias_0] = 'Lime' WHERE [nID] = 2");

            int id;
            Assert.Equal("Red", colours.FirstNameFromAlias("Scarlet", out id));
            Assert.Equal(1, id);
            Assert.Equal("Green", colours.FirstNameFromAlias("Lime", out id));
            // The lookup also matches the choice name itself, not only the aliases.
            Assert.Equal("Blue", colours.FirstNameFromAlias("Blue", out id));
            Assert.Equal(3, id);
            // With no match, the result is an empty name and ID_NotFound.
            Assert.Equal("", colours.FirstNameFromAlias("Mauve", out id));
            Assert.Equal(ChoiceTable.ID_NotFound, id);
        }

        [Fact]
        public void FindsChoicesByCustomIDOrTheNearestOne()
        {
            var colours = Colours(true);
            colours.AddChoiceToDB(new ChoiceValue { ID = 9, Name = "Nine", CustomID = 9 });
            // Green answers to custom ID 2. Custom ID 5 has no exact match, so GetFromCustomID
            // returns null.
            Assert.Equal("Green", colours.GetFromCustomID(2).Name);
            Assert.Null(colours.GetFromCustomID(5));
            // FindBestMatchCustomID falls back to a neighbour when there is no exact match: 5
            // resolves to Blue rather than Nine, and 0, below every custom ID, resolves to Red.
            Assert.Equal("Blue", colours.FindBestMatchCustomID(5).Name);
            Assert.Equal("Red", colours.FindBestMatchCustomID(0).Name);
        }

        [Fact]
        public void DependentValuesAndImportTimes()
        {
            var colours = Colours();
            colours.CreateDependentValueColumnInTable("tblShades");
            // Creating the dependent column also records tblShades as the dependent table in the
            // registration row.
            Assert.Equal("tblShades", _users.ExecuteScalar("SELECT [tDependentTable] FROM [tblDtsFieldValueTables] WHERE [tSourceTableName] = 'tblColours'"));
            // Teal takes ID 4, the lookup by ID just after this relies on that.
            colours.AddChoiceToDB(new ChoiceValue { Name = "Teal", DependentValue = 33 });
            Assert.Equal(33, colours.GetDependentValueID("Teal"));
            Assert.Equal(33, colours.GetDependentValueID(4));
            // A choice without a dependent value reports 0, while an unknown name or ID reports
            // ID_NotFound.
            Assert.Equal(0, colours.GetDependentValueID("Red"));
            Assert.Equal(ChoiceTable.ID_NotFound, colours.GetDependentValueID("Mauve"));
            Assert.Equal(ChoiceTable.ID_NotFound, colours.GetDependentValueID(77));

            // Without the import date column, and again while the column is still empty, the
            // latest timestamp is DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, colours.GetLatestImportedTS());
            colours.Table.AddField(ChoiceValue.FLD_LAST_IMPORTED_DATE, DataType.DateTime, 0);
            Assert.Equal(DateTime.MinValue, colours.GetLatestImportedTS());
            DateTime before = DateTime.Now.AddSeconds(-1);
            // Red already exists, so only Pink is added and it takes the next ID, 5, after Teal's
            // 4. The true argument stamps the import date, which must fall within a second of the
            // call.
            colours.AddChoicesToDB(new[] { "Red", "Pink" }, true);
            Assert.InRange(colours.GetLatestImportedTS(), before, DateTime.Now.AddSeconds(1));
            Assert.Equal(5, colours.GetID("Pink"));
        }
    }
}
