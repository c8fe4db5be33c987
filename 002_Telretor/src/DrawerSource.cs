/// <summary>
/// The part drawer ring a part was taken from (PartItem sets it from the index of ring 0), reported to Tracking.
/// </summary>
public enum DrawerSource
{
	None,
	Character_Parts,
	Jewellery_Parts,
	Blueprints,
	Jewellery_Kits
}
