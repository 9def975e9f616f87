/// <summary>A location's crowd, lowest tier first. Global: PropertyInspectorUI and CityLocationSpot import no KitchenRivals namespace.</summary>
public enum SocialTier { StudentCasual, SuburbanFamily, DowntownCommercial, GourmetLuxury }
