/*
 * Checks how DtsFieldDef takes its values from a DeclaredDtsField, a Field or a ChoiceTableDef. It
 * also checks how the definition writes those values as a query string of numbered keys and how it
 * builds its join to a main table. Every object is built in memory, with no data store.
 * DeclaredDtsFieldCollection is checked for the order of its listings and for the null it returns
 * when empty.
 */
using System;
using Xunit;

namespace CyneZo.Tests
{
    public class J08_FieldDefinitionTests
    {
        [Fact]
        public void CopiesADeclaredFieldAndWritesItAsAQueryString()
        {
            // The caption and label arguments are empty, so both captions fall back to the GID,
            // and BoundControlName is the ID written as text.
            var declared = new DeclaredDtsField(12, "tName", "PersonName", "", "", DataType.Text, true, 4);
            var def = new DtsFieldDef(declared);
            Assert.Equal("PersonName", def.Caption);
            Assert.Equal("PersonName", def.LabelCaption);
            Assert.Equal("12", def.BoundControlName);
            Assert.True(def.Enabled && def.Visible && def.KeepHistory);
            Assert.Equal(4, def.TabID);

            // Only the requested keys are written, in the order they are passed, each as key=value
            // and joined by &.
            Assert.Equal("1=12&4=tName&8=PersonName", def.ToString(DtsFieldDef.FLD_ID_ID, DtsFieldDef.FLD_ID_NAME, DtsFieldDef.FLD_ID_CAPTION));
            string all = def.ToString();
            // The full form uses its own fixed key order, so key 15 comes before key 8 and the
            // string ends with key 31.
            Assert.StartsWith("1=12&2=&3=0&4=tName&5=1&6=10&7=0&15=False&8=PersonName", all);
            Assert.EndsWith("&31=PersonName", all);
        }

        [Fact]
        public void DeclaredCaptionsFallBackInTurn()
        {
            var withLabel = new DtsFieldDef(new DeclaredDtsField(1, "a", "G", "Cap", "Label"));
            Assert.Equal(("Cap", "Label", "G"), (withLabel.Caption, withLabel.LabelCaption, withLabel.GID));
            var withCaption = new DtsFieldDef(new DeclaredDtsField(1, "a", "G", "Cap"));
            // With no label given, LabelCaption falls back to the Caption.
            Assert.Equal("Cap", withCaption.LabelCaption);

            var noGid = new DtsFieldDef { Caption = "Kept" };
            // Copying a declared field whose GID argument is empty keeps the Caption set before
            // and leaves GID null.
            noGid.CopyFrom(new DeclaredDtsField(2, "b", "", "Ignored"));
            Assert.Equal("Kept", noGid.Caption);
            Assert.Null(noGid.GID);
        }

        [Fact]
        public void CopiesAFieldWithSingleChoiceSizeAndEncodedValues()
        {
            var fld = new Field(null)
            {
                Name = "nStatus", Table = "tblPeople", ChoiceTable = "tblStatus", ChoiceTable_Where = "a=1 & b",
                ChoiceTable_DSType = VNDataStore.DataStoreType.cenUsers, RelationshipType = TableRelationshipType.RelationshipType1_1Table,
                DataSize = 9, DataType = DataType.SingleChoice, GID = "Status"
            };
            fld.ID = 5;
            fld.DataSize = 9;
            var copy = new DtsFieldDef(fld);
            // The SingleChoice field's DataSize of 9 comes across as 3.
            Assert.Equal(3, copy.DataSize);
            Assert.Equal(("nStatus", "tblStatus", 5, "5"), (copy.Name, copy.ChoiceTable, copy.ID, copy.BoundControlName));
            Assert.Equal(TableRelationshipType.RelationshipType1_1Table, copy.RelationshipType);
            // The where text is URL-encoded on output: '=' becomes %3d, each space becomes + and &
            // becomes %26, so the value cannot split the key=value&key=value string.
            Assert.Equal("24=a%3d1+%26+b", copy.ToString(DtsFieldDef.FLD_ID_WHERE));
        }

        [Fact]
        public void EscapeFieldNameReplacesEveryCharacterThatIsNoLetterOrDigit()
        {
            // Each character that is not a letter or digit becomes one underscore, so the space,
            // '-' and '!' in "a b-c!" give "a_b_c_".
            Assert.Equal("a_b_c_", DtsFieldDef.EscapeFieldName("a b-c!"));
            Assert.Equal("Plain9", DtsFieldDef.EscapeFieldName("Plain9"));
        }

        [Fact]
        public void JoinsAOneToOneTableOnTheAliasFields()
        {
            var def = new DtsFieldDef { Table = "tblExtra", AliasSourceTable = "nPersonID;nOwnerID", RelationshipType = TableRelationshipType.RelationshipType1_1Table };
            // In AliasSourceTable the part before ';' names the main table's column and the part
            // after it names the joined table's column.
            Assert.Equal("[tblPeople] INNER JOIN [tblExtra] AS [tblExtra] ON [tblPeople].[nPersonID] = [tblExtra].[nOwnerID]", def.GetJoinWithMainTable("tblPeople").GetFrom());
            def.AliasSourceTable = "";
            var join = def.GetJoinWithMainTable("tblPeople");
            // With no alias fields, both sides of the join fall back to nID.
            Assert.Equal(("nID", "nID"), (join.Field1, join.Field2));
            def.RelationshipType = TableRelationshipType.RelationshipTypeMainTable;
            // A field on the main table itself yields a join whose Table1 is null.
            Assert.Null(def.GetJoinWithMainTable("tblPeople").Table1);
        }

        [Fact]
        public void SetChoiceTableMovesADefinitionStoreListToTheUsersStore()
        {
            var tableDef = new ChoiceTableDef { SourceTableName = "tblColours", CustomOrder = true, DSType = VNDataStore.DataStoreType.cenDef };
            var def = new DtsFieldDef();
            def.SetChoiceTable(tableDef);
            Assert.Equal(("tblColours", true, VNDataStore.DataStoreType.cenUsers), (def.ChoiceTable, def.ChoiceTable_ChoiceOrder, def.ChoiceTable_DSType));
            // SetChoiceTable also changes the ChoiceTableDef passed in, whose cenDef store type
            // becomes cenUsers as well, and it copies CustomOrder into ChoiceTable_ChoiceOrder.
            Assert.Equal(VNDataStore.DataStoreType.cenUsers, tableDef.DSType);
        }

        [Fact]
        public void DeclaredFieldCollectionListsNamesAndIDs()
        {
            var a = new DeclaredDtsField(1, "a");
            var b = new DeclaredDtsField(2, "b", "B");
            var coll = new DeclaredDtsFieldCollection(a, b);
            Assert.Equal(new[] { "a", "b" }, coll.GetFieldNames());
            Assert.Same(a, coll.Fields[0]);
            Assert.Equal(new[] { 1, 2 }, DeclaredDtsFieldCollection.GetFieldIDs(a, b));
            // With no fields, both listings return null rather than an empty array.
            Assert.Null(new DeclaredDtsFieldCollection().GetFieldNames());
            Assert.Null(DeclaredDtsFieldCollection.GetFieldIDs());
        }
    }
}
