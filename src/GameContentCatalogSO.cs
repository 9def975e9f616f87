/*
 * Gathers a game's content assets into one catalog and checks them as a whole. Definitions streams
 * the shared-base definitions one list at a time. ValidateContent checks the required parts, the
 * balance asset, each definition list, recipe IDs and values, upgrade prerequisite chains and
 * tutorial steps. It throws InvalidOperationException at the first problem. Rival, staff, upgrade
 * and tutorial assets are declared alongside, and each turns its Inspector fields into simulation
 * or UI definition objects.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[CreateAssetMenuAttribute(menuName="Kitchen Rivals/Content Catalog")]
public sealed class GameContentCatalogSO : ScriptableObject
{
    public RecipeListSO recipes; public List<StaffDefinitionSO> staff=new(); public List<UpgradeDefinitionSO> upgrades=new(); public List<EquipmentDefinitionSO> equipment=new(); public List<CustomerArchetypeSO> customers=new(); public List<CityTrendSO> trends=new(); public List<RivalDefinitionSO> rivals=new(); public List<EstablishmentLocationSO> locations=new(); public GameBalanceSO balance; public TutorialSequenceSO tutorial;
    /// <summary>
    /// Lazy iterator in a fixed order: staff, upgrades, equipment, customers, trends, rivals,
    /// locations. Recipes, balance and tutorial are not included.
    /// </summary>
    public System.Collections.Generic.IEnumerable<ContentDefinitionSO> Definitions() { foreach(var x in staff) yield return x; foreach(var x in upgrades) yield return x; foreach(var x in equipment) yield return x; foreach(var x in customers) yield return x; foreach(var x in trends) yield return x; foreach(var x in rivals) yield return x; foreach(var x in locations) yield return x; }
    public void ValidateContent() {
        // Staff, upgrades, equipment, rivals and locations may be empty, but customers and trends
        // need at least one entry. IDs must be unique only within each list, so the same ID in two
        // lists passes. Each upgrade's chain is walked, and every link must be in the upgrades
        // list and appear only once. So A→B→A throws on reaching A again, as does an unlisted
        // prerequisite. Tutorial steps need a non-null entry with a unique id before their own
        // Validate runs.
        if(recipes==null||recipes.recipeSOList==null||recipes.recipeSOList.Count==0||balance==null||tutorial==null||customers.Count==0||trends.Count==0) throw new InvalidOperationException("Catalog requires recipes, balance, tutorial, customers and trends."); balance.ValidateBalance(); ValidateList(staff);ValidateList(upgrades);ValidateList(equipment);ValidateList(customers);ValidateList(trends);ValidateList(rivals);ValidateList(locations);var ids=new HashSet<string>(StringComparer.Ordinal); foreach(var r in recipes.recipeSOList){if(r==null||string.IsNullOrWhiteSpace(r.StableId)||!ids.Add(r.StableId))throw new InvalidOperationException("Missing recipe or duplicate recipe ID."); if(r.kitchenObjectSOList==null||r.kitchenObjectSOList.Count==0||r.kitchenObjectSOList.Contains(null)||r.standardPrice<0||r.ingredientCost<0||r.cookingTime<=0||r.difficulty<0||r.difficulty>1) throw new InvalidOperationException(r.StableId+": invalid recipe ingredients or balance values.");} foreach(var u in upgrades){var seen=new HashSet<UpgradeDefinitionSO>();for(var c=u;c!=null;c=c.prerequisite)if(!upgrades.Contains(c)||!seen.Add(c))throw new InvalidOperationException(u.id+": missing or cyclic prerequisite.");} var steps=new HashSet<string>(); foreach(var s in tutorial.steps) { if(s==null||!steps.Add(s.id))throw new InvalidOperationException("Missing or duplicate tutorial step."); s.Validate();} }
    /// <summary>
    /// Rejects null entries and duplicate ids using ordinal, case-sensitive comparison. It then
    /// runs each asset's own ValidateDefinition, which happens only after that entry passes the ID
    /// check.
    /// </summary>
    static void ValidateList<T>(List<T> list) where T:ContentDefinitionSO {var ids=new HashSet<string>(StringComparer.Ordinal);foreach(var x in list){if(x==null||!ids.Add(x.id))throw new InvalidOperationException(typeof(T).Name+": missing asset or duplicate ID.");x.ValidateDefinition();}}
}
/// <summary>
/// CreateState copies the rival's fields into a new simulation state. Validation reports the asset
/// name because the id may be blank.
/// </summary>
[CreateAssetMenu(menuName="Kitchen Rivals/Rival")] public sealed class RivalDefinitionSO : ContentDefinitionSO { [Range(0,1)]public float culinaryPrestige; [Range(0,1)]public float citizenPreference; [Min(0)]public float dailyGrowth=.002f; public KitchenRivals.Simulation.RivalRestaurantState CreateState()=>new() { id=id,displayName=displayName,culinaryPrestige=culinaryPrestige,citizenPreference=citizenPreference,dailyGrowth=dailyGrowth }; public override void ValidateDefinition(){if(string.IsNullOrWhiteSpace(id)||string.IsNullOrWhiteSpace(displayName)||culinaryPrestige<0||culinaryPrestige>1||citizenPreference<0||citizenPreference>1||dailyGrowth<0)throw new InvalidOperationException(name+": invalid rival definition.");}}
/// <summary>
/// Validation builds the simulation definition and calls its Validate, so the staff rules are kept
/// there.
/// </summary>
[CreateAssetMenu(menuName="Kitchen Rivals/Staff")] public sealed class StaffDefinitionSO : ContentDefinitionSO { [Min(0)]public int hiringCost;[Min(0)]public int dailyWage; [Range(.25f,2)]public float effectiveness=1f; public Sprite portrait; public KitchenRivals.Simulation.StaffRole role; public KitchenRivals.Simulation.EmployeeDefinition ToDefinition()=>new(){id=id,displayName=displayName,role=role,hiringCost=hiringCost,dailyWage=dailyWage,effectiveness=effectiveness}; public override void ValidateDefinition()=>ToDefinition().Validate(); }
/// <summary>
/// An upgrade with no prerequisite gets a null prerequisiteId. Cycles are caught by the catalog's
/// validation.
/// </summary>
[CreateAssetMenu(menuName="Kitchen Rivals/Upgrade")] public sealed class UpgradeDefinitionSO : ContentDefinitionSO { [Min(0)]public int price; public UpgradeDefinitionSO prerequisite; [Range(0,1)]public float culinaryBonus,citizenBonus; public KitchenRivals.Simulation.UpgradeDefinition ToDefinition()=>new(){id=id,displayName=displayName,price=price,prerequisiteId=prerequisite!=null?prerequisite.id:null,culinaryBonus=culinaryBonus,citizenBonus=citizenBonus}; public override void ValidateDefinition()=>ToDefinition().Validate(); }
/// <summary>
/// CreateSteps returns new step objects that copy five fields, so editing them does not change the
/// asset's list.
/// </summary>
[CreateAssetMenu(menuName="Kitchen Rivals/Tutorial Sequence")] public sealed class TutorialSequenceSO : ScriptableObject { public List<KitchenRivals.UI.TutorialStepDefinition> steps=new(); public List<KitchenRivals.UI.TutorialStepDefinition> CreateSteps()=>steps.ConvertAll(s=>new KitchenRivals.UI.TutorialStepDefinition{id=s.id,titleLocalizationKey=s.titleLocalizationKey,bodyLocalizationKey=s.bodyLocalizationKey,requiredEvent=s.requiredEvent,optional=s.optional}); }
