/*
 * Loads an XML export into GenericEditor and reads it back: whole groups, groups filtered by
 * "group:property:value" paths, single items, item properties, number ranges, and reflective
 * assignment onto a plain object. The data tests first build a GameObject with a GenericEditor
 * whose XML asset is the constant below and call Load; after that the static lookups see the data.
 * One test sets the current culture to German so that number parsing meets a comma decimal
 * separator. The last test reads canned server replies from FakeResponse through MFAPIHelper's
 * typed getters.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Shares the "engine" collection with the other engine-driven test classes, so xUnit runs them
	/// one after another, not alongside each other.
	/// </summary>
	[Collection("engine")]
	public class DataTests
	{
		/// <summary>
		/// Group_Items holds three items. House (u1) is a Building with a repeated Bell Cost and a
		/// second sub-category that holds its Display Name. Tree (u2) is a Decoration whose own
		/// UniqueID property is "alias". Shop (u3) is a Building. The Range value has a third part,
		/// x, that is not a number.
		/// </summary>
		const string Xml = @"<?xml version=""1.0""?>
<CrafterExportData><WorldData>
 <MainCategoryDataItems><Name>Group_Items</Name><MainCategoryItems>
  <MainCategoryData><Name>House</Name><UniqueID>u1</UniqueID><SubCategoryItems>
   <SubCategoryData><Items>
    <LayoutItemData><LayoutItemName>Type</LayoutItemName><Data>Building</Data></LayoutItemData>
    <LayoutItemData><LayoutItemName>Bell Cost</LayoutItemName><Data>25</Data></LayoutItemData>
    <LayoutItemData><LayoutItemName>Bell Cost</LayoutItemName><Data>99</Data></LayoutItemData>
    <LayoutItemData><LayoutItemName>Build time (HH:MM:SS)</LayoutItemName><Data>00:00:05</Data></LayoutItemData>
    <LayoutItemData><LayoutItemName>Unique Building</LayoutItemName><Data>True</Data></LayoutItemData>
    <LayoutItemData><LayoutItemName>Range</LayoutItemName><Data>1:2.5:x</Data></LayoutItemData>
    <LayoutItemData><LayoutItemName>Speed</LayoutItemName><Data>1.5</Data></LayoutItemData>
   </Items></SubCategoryData>
   <SubCategoryData><Items>
    <LayoutItemData><LayoutItemName>Display Name</LayoutItemName><Data>Elf House</Data></LayoutItemData>
   </Items></SubCategoryData>
  </SubCategoryItems></MainCategoryData>
  <MainCategoryData><Name>Tree</Name><UniqueID>u2</UniqueID><SubCategoryItems>
   <SubCategoryData><Items>
    <LayoutItemData><LayoutItemName>Type</LayoutItemName><Data>Decoration</Data></LayoutItemData>
    <LayoutItemData><LayoutItemName>UniqueID</LayoutItemName><Data>alias</Data></LayoutItemData>
   </Items></SubCategoryData>
  </SubCategoryItems></MainCategoryData>
  <MainCategoryData><Name>Shop</Name><UniqueID>u3</UniqueID><SubCategoryItems>
   <SubCategoryData><Items>
    <LayoutItemData><LayoutItemName>Type</LayoutItemName><Data>Building</Data></LayoutItemData>
   </Items></SubCategoryData>
  </SubCategoryItems></MainCategoryData>
 </MainCategoryItems></MainCategoryDataItems>
</WorldData></CrafterExportData>";

		/// <summary>
		/// One field for each conversion Assign has to choose: int, string, bool, TimeSpan, float
		/// array and float.
		/// </summary>
		public class Target
		{
			public int BellCost;
			public string Name;
			public bool UniqueBuilding;
			public System.TimeSpan BuildTime;
			public float[] Range;
			public float Speed;
		}

		/// <summary>
		/// Load must return true before any of the static lookups below can see the items.
		/// </summary>
		static void LoadXml()
		{
			var go = new GameObject("data");
			var ge = go.AddComponent<GenericEditor>();
			ge.GameDataXmlFile = new TextAsset(Xml);
			Assert.True(ge.Load());
		}

		[Fact]
		public void GenericEditorLooksUpWorldsIdsAndProperties()
		{
			LoadXml();
			// A path of just the group name gives all three items; adding a property name keeps
			// the items that have it, and all three have Type.
			Assert.Equal(3, GenericEditor.GetGroup("Group_Items").Count);
			Assert.Equal(3, GenericEditor.GetGroup("Group_Items:Type").Count);
			Assert.Equal("Tree", GenericEditor.GetSingleItem("Group_Items:UniqueID:u2").Name);
			// no item with that id: falls through to a property named UniqueID
			Assert.Equal("Tree", GenericEditor.GetSingleItem("Group_Items:UniqueID:alias").Name);
			// A property value filters the group, and the items stay in export order.
			var buildings = GenericEditor.GetGroup("Group_Items:Type:Building");
			Assert.Equal(new[] { "House", "Shop" }, buildings.ConvertAll(b => b.Name));
			// the first duplicate wins; properties of all sub-categories are joined
			Assert.Equal("25", GenericEditor.GetItemProperty("Group_Items:UniqueID:u1", "Bell Cost"));
			Assert.Equal("Elf House", GenericEditor.GetItemProperty("Group_Items:UniqueID:u1", "Display Name"));
			// A known item that lacks the property gives an empty string; an unknown id gives
			// null, as the next assertion checks.
			Assert.Equal("", GenericEditor.GetItemProperty("Group_Items:UniqueID:u1", "Missing"));
			Assert.Null(GenericEditor.GetItemProperty("Group_Items:UniqueID:none", "Type"));
			// An unknown group gives an empty list, not null.
			Assert.Empty(GenericEditor.GetGroup("Group_None"));
		}

		[Fact]
		public void SubCategoryReadsRangesAndAssignsByFieldType()
		{
			// The culture is saved so the finally block can restore it for later tests in the same
			// process.
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");	// a device whose decimal separator is a comma
			try { ReadsRangesAndAssignsByFieldType(); }
			finally { CultureInfo.CurrentCulture = culture; }
		}

		static void ReadsRangesAndAssignsByFieldType()
		{
			LoadXml();
			var house = GenericEditor.GetSingleItem("Group_Items:UniqueID:u1");
			// "1:2.5:x" is split on colons. 2.5 still parses with its dot under de-DE, and the
			// unparseable x becomes 0. A missing property gives the single value 0.
			Assert.Equal(new[] { 1f, 2.5f, 0f }, house.GetPropAsRange("Range"));
			Assert.Equal(new[] { 0f }, house.GetPropAsRange("Missing"));
			var t = new Target();
			// With a null field name, Assign finds the field from the property name ("Bell Cost"
			// to BellCost). Display Name has no matching field, so Name is given explicitly.
			house.Assign("Bell Cost", t, null);
			house.Assign("Display Name", t, "Name");
			house.Assign("Unique Building", t, null);
			// The property name contains spaces, brackets and colons, so the field is named;
			// "00:00:05" must become five seconds.
			house.Assign("Build time (HH:MM:SS)", t, "BuildTime");
			house.Assign("Range", t, null);
			house.Assign("Speed", t, null);
			// 25, not 99: Assign also takes the first of the two Bell Cost entries.
			Assert.Equal(25, t.BellCost);
			Assert.Equal("Elf House", t.Name);
			Assert.True(t.UniqueBuilding);
			Assert.Equal(System.TimeSpan.FromSeconds(5), t.BuildTime);
			Assert.Equal(2.5f, t.Range[1]);
			Assert.Equal(1.5f, t.Speed);
		}

		[Fact]
		public void FakeResponsesAreParsedAndReadByTheHelper()
		{
			// Only some request names have canned replies. A name without one gives a FakeResponse
			// whose parsed response is null.
			Assert.True(FakeResponse.CanFake("getCatalog"));
			Assert.False(FakeResponse.CanFake("loginUser"));
			Assert.Null(new FakeResponse("loginUser").parsedResponse());
			var body = new FakeResponse("getCatalog").parsedBody();
			Assert.Equal("catalogRes", body["_t"]);
			// Parsed JSON comes back as dictionaries and lists of object, hence the casts.
			var item = (Dictionary<string, object>)((List<object>)body["catalog_items"])[0];
			Assert.Equal("508ab82b16046c28b655ff74", MFAPIHelper.GetId(item));
			// Cost is a nested dictionary, so it is read with GetDictionary and then GetInt.
			Assert.Equal(100, MFAPIHelper.GetInt("crystal", MFAPIHelper.GetDictionary(item, "cost")));
			Assert.Equal(2f, MFAPIHelper.GetFloat("buildTime", item));
			var map = MFAPIHelper.GetDictionary(new FakeResponse("getHomeBase").parsedBody(), "map");
			Assert.Equal("5086b98753d763940204bd2b", MFAPIHelper.GetId(map));
			// GetInt throws KeyNotFoundException on an absent key instead of returning a default.
			Assert.Throws<KeyNotFoundException>(() => MFAPIHelper.GetInt("missing", map));
		}
	}
}
