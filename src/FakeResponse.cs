using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Canned offline replies shaped like server responses, so callers can use them through IResponse.
/// </summary>
public class FakeResponse : IResponse
{
	public FakeResponse(string id)
	{
		this.id = id;
	}

	/// <summary>
	/// Only these two message names have canned replies. Any other id makes parsedResponse return
	/// null, so callers should check this first.
	/// </summary>
	public static bool CanFake(string message)
	{
		return message == "getHomeBase" || message == "getCatalog";
	}

	public Dictionary<string, object> parsedResponse()
	{
		// The canned string is parsed lazily and cached per instance, so each new FakeResponse
		// parses it again.
		if (this.id == "getHomeBase" && this._fullResponse == null)
		{
			// Home base reply. It uses the same "mfmessage"/"mfheader" envelope as the server. The
			// body "_t" is "getHomeBaseRes", and "map" holds an "_id.$oid", the layoutId prefab
			// path and a "mapBuildings" list. Each building has id, unitType, position and
			// rotation fields, and the barracks entry has an empty unitQueue.
			this._fullResponse = (Dictionary<string, object>)MiniJSON.Json.Deserialize("{\"_t\":\"mfmessage\",\"header\":{\"_t\":\"mfheader\",\"fbid\":\"100000000000001\",\"sid\":\"240B88C2\",\"et\":245},\"body\":{\"_t\":\"getHomeBaseRes\",\"map\":{\"_id\":{\"$oid\":\"5086b98753d763940204bd2b\"},\"homeBase\":true,\"layoutId\":\"Map/Maps/HomePlanet/HomePlanetMap\",\"mapBuildings\":[{\"id\":\"battleShip\",\"unitType\":198,\"factionIndex\":1,\"posX\":1,\"posY\":0,\"posZ\":0,\"rotX\":0,\"rotY\":0,\"rotZ\":0,\"placedTimeStamp\":\"10/1/2012 10:58:58 AM\",\"level\":1},{\"id\":\"motherShip\",\"unitType\":198,\"factionIndex\":1,\"posX\":-1,\"posY\":0,\"posZ\":0,\"rotX\":0,\"rotY\":0,\"rotZ\":0,\"placedTimeStamp\":\"10/1/2012 10:58:58 AM\",\"level\":1},{\"idInstance\":\"0668441d-08c5-4fb9-91ea-6b248b3c25d4\",\"id\":\"barracks\",\"unitType\":70,\"posX\":0,\"posY\":0,\"posZ\":-3,\"rotX\":0,\"rotY\":0,\"rotZ\":0,\"placedTimeStamp\":\"10/23/2012 12:48:35\",\"collectedTimeStamp\":\"10/23/2012 12:48:35\",\"unitQueue\":[]}],\"name\":\"HomeBase\",\"uid\":\"100000000000001\",\"version\":\"1.0.0\"}}}");
		}
		if (this.id == "getCatalog" && this._fullResponse == null)
		{
			// Catalog reply with body "_t" "catalogRes" and a "catalog_items" list. Each item has
			// an "_id.$oid" that MFAPIHelper.GetId can read, a csvIndex key, a catalog of
			// BuildingsCatalog or UnitsCatalog, and cost as a resource-to-amount map. It also has
			// requiredLevel and buildTime. requiredTech is always null and some tags are null, so
			// readers must allow null values.
			this._fullResponse = (Dictionary<string, object>)MiniJSON.Json.Deserialize("{\"_t\":\"mfmessage\",\"header\":{\"_t\":\"mfheader\",\"fbid\":\"100000000000001\",\"sid\":\"2D988733\",\"et\":225},\"body\":{\"_t\":\"catalogRes\",\"catalog_items\":[{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff74\"},\"csvIndex\":\"gasExtractor\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Gas Extractor\",\"description\":\"gasExtractorDescriptionId\",\"cost\":{\"crystal\":100},\"costEarly\":{\"hardCash\":0},\"icons\":\"icongasExtractor\",\"tags\":\"Building,Resources\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff75\"},\"csvIndex\":\"unitMarine\",\"catalog\":\"UnitsCatalog\",\"name\":\"Marine\",\"description\":\"unitMarineDescriptionId\",\"cost\":{\"crystal\":50},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconunitMarine\",\"tags\":\"Barracks\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":20},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff76\"},\"csvIndex\":\"unitGrenadier\",\"catalog\":\"UnitsCatalog\",\"name\":\"Grenadier\",\"description\":\"unitGrenadierDescriptionId\",\"cost\":{\"crystal\":120,\"vespene\":25},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconunitGrenadier\",\"tags\":\"Barracks\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":20},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff7b\"},\"csvIndex\":\"unitMechaHeavy\",\"catalog\":\"UnitsCatalog\",\"name\":\"Heavy Mecha\",\"description\":\"unitMechaHeavyId\",\"cost\":{\"crystal\":150,\"vespene\":150},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconunitMechaHeavy\",\"tags\":\"Factory\",\"requiredLevel\":2,\"requiredTech\":null,\"buildTime\":30},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff7e\"},\"csvIndex\":\"unitWorker\",\"catalog\":\"UnitsCatalog\",\"name\":\"Worker\",\"description\":\"unitWorkerDescriptionId\",\"cost\":{\"crystal\":50},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconunitWorker\",\"tags\":null,\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff7f\"},\"csvIndex\":\"unitRaptor\",\"catalog\":\"UnitsCatalog\",\"name\":\"Raptor\",\"description\":\"unitRaptorDecriptionId\",\"cost\":{\"crystal\":150,\"vespene\":125},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconunitRaptor\",\"tags\":\"Starport\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff83\"},\"csvIndex\":\"unitPredator\",\"catalog\":\"UnitsCatalog\",\"name\":\"Predator\",\"description\":\"unitPredatorDescriptionId\",\"cost\":{\"crystal\":100,\"vespene\":150},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconunitPredator\",\"tags\":\"Starport\",\"requiredLevel\":2,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff67\"},\"csvIndex\":\"barracks\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Barracks\",\"description\":\"barracksDescriptionId\",\"cost\":{\"crystal\":100},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconbarracks\",\"tags\":\"Building,Units\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff68\"},\"csvIndex\":\"bunker\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Bunker\",\"description\":\"bunkerDescriptionId\",\"cost\":{\"crystal\":150},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconbunker\",\"tags\":\"Building,Defense\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff69\"},\"csvIndex\":\"factory\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Factory\",\"description\":\"factoryDescriptionId\",\"cost\":{\"crystal\":200,\"vespene\":50},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconfactory\",\"tags\":\"Building,Units\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff6a\"},\"csvIndex\":\"starport\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Starport\",\"description\":\"starportDescriptionId\",\"cost\":{\"crystal\":150,\"vespene\":250},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconstarPort\",\"tags\":\"Building,Units\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff6b\"},\"csvIndex\":\"turretSniper\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Sniper Tower\",\"description\":\"turretSniperDescriptionId\",\"cost\":{\"crystal\":200},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconturretSniper\",\"tags\":\"Building,Defense\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff6c\"},\"csvIndex\":\"turretAOE\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Cannon Tower\",\"description\":\"turretAOEDescriptionId\",\"cost\":{\"crystal\":100,\"vespene\":50},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconturretAOE\",\"tags\":\"Building,Defense\",\"requiredLevel\":2,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff6d\"},\"csvIndex\":\"turretAir\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Air Tower\",\"description\":\"turretAirDescriptionId\",\"cost\":{\"crystal\":200},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconturretAir\",\"tags\":\"Building,Defense\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff6e\"},\"csvIndex\":\"turretSpam\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Electric Tower\",\"description\":\"turretSpamDescriptionId\",\"cost\":{\"crystal\":100},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconturretSpam\",\"tags\":\"Building,Defense\",\"requiredLevel\":2,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff6f\"},\"csvIndex\":\"turretStrong\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Strong Tower\",\"description\":\"turretStrongDescriptionId\",\"cost\":{\"crystal\":150},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconturretStrong\",\"tags\":\"Building,Defense\",\"requiredLevel\":3,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff70\"},\"csvIndex\":\"wall\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Wall\",\"description\":\"wallDescriptionId\",\"cost\":{\"crystal\":75},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconwall\",\"tags\":\"Building,Defense\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff71\"},\"csvIndex\":\"wallStrong\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Strong Wall\",\"description\":\"wallStrongDescriptionId\",\"cost\":{\"crystal\":150},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconwallStrong\",\"tags\":\"Building,Defense\",\"requiredLevel\":3,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff72\"},\"csvIndex\":\"battleShip\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Battleship\",\"description\":\"battleShipDescriptionId\",\"cost\":{\"crystal\":150},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconbattleShip\",\"tags\":\"Building\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff73\"},\"csvIndex\":\"crystalExtractor\",\"catalog\":\"BuildingsCatalog\",\"name\":\"Crystal Exctractor\",\"description\":\"crystalExtractorDescriptionId\",\"cost\":{\"crystal\":100},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconcrystalExtractor\",\"tags\":\"Building,Resources\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff7c\"},\"csvIndex\":\"unitMechaLight\",\"catalog\":\"UnitsCatalog\",\"name\":\"Light Mecha\",\"description\":\"unitMechaLightId\",\"cost\":{\"crystal\":50,\"vespene\":150},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconunitMechaLight\",\"tags\":\"Factory\",\"requiredLevel\":2,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff81\"},\"csvIndex\":\"unitTank\",\"catalog\":\"UnitsCatalog\",\"name\":\"Tank\",\"description\":\"unitTankDesciptionId\",\"cost\":{\"crystal\":150,\"vespene\":30},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconunitTank\",\"tags\":\"Factory\",\"requiredLevel\":1,\"requiredTech\":null,\"buildTime\":2},{\"_id\":{\"$oid\":\"508ab82b16046c28b655ff79\"},\"csvIndex\":\"unitMarineArmoredPro\",\"catalog\":\"UnitsCatalog\",\"name\":\"Armored Marine\",\"description\":\"unitMarineArmoredProId\",\"cost\":{\"crystal\":500,\"vespene\":500},\"costEarly\":{\"hardCash\":0},\"icons\":\"iconunitMarineArmoredPro\",\"tags\":\"Barracks\",\"requiredLevel\":2,\"requiredTech\":null,\"buildTime\":2}]}}");
		}
		// Null for any id other than the two handled above.
		return this._fullResponse;
	}

	public Dictionary<string, object> parsedBody()
	{
		Dictionary<string, object> dictionary = this.parsedResponse();
		// Both canned replies contain a "body".
		return (Dictionary<string, object>)dictionary["body"];
	}

	private string id;

	private Dictionary<string, object> _fullResponse;
}
