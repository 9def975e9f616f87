/*
 * Presents and manages hired staff. BuildStaffCatalog turns the catalog's staff entries into
 * employee definitions, which hiring, the candidate list, wage totals and role strength all look
 * up, so it has to run before those are used. Hiring and role changes are handed to the roster
 * rules, and only when they succeed is the profile saved and Changed raised. Role strength feeds
 * the patience and quality bonuses used elsewhere.
 */
using KitchenRivals.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

internal sealed class StaffService
{
    public event Action Changed;
    private readonly ProfilePersistenceService persistence;
    private RestaurantProfile profile => persistence.Profile;
    private GameContentCatalogSO contentCatalog => persistence.Catalog;
    private int MaximumStaff => contentCatalog.balance.maximumStaff;
    private readonly List<EmployeeDefinition> employeeCatalog = new List<EmployeeDefinition>();

    private Sprite GetStaffPortrait(string id) => contentCatalog.staff.Find(x => x.id == id)?.portrait;
    public int DailyWages => StaffRoster.CalculateDailyWages(profile, employeeCatalog);

    public StaffService(ProfilePersistenceService persistence) { this.persistence = persistence; }

    public void BuildStaffCatalog()
    {
        employeeCatalog.Clear();
        foreach (var definition in contentCatalog.staff) employeeCatalog.Add(definition.ToDefinition());
    }

    public List<DeliveryManager.EmployeePresentation> GetEmployeeCandidates()
    {
        var entries = new List<DeliveryManager.EmployeePresentation>();
        foreach (var definition in employeeCatalog)
        {
            // Each definition shows the first hired employee that matches it, if any; an unhired
            // entry shows the definition's default role.
            var employee = profile.employees?.Find(x => x.employeeDefinitionId == definition.id);
            bool hired = employee != null && employee.employeeDefinitionId == definition.id;
            // A hired entry always counts as affordable.
            entries.Add(new DeliveryManager.EmployeePresentation
            {
                definitionId = definition.id,
                portrait = GetStaffPortrait(definition.id),
                instanceId = hired ? employee.instanceId : null,
                displayName = definition.displayName,
                assignedRole = hired ? employee.assignedRole : definition.role,
                hiringCost = definition.hiringCost,
                dailyWage = definition.dailyWage,
                effectiveness = definition.effectiveness,
                hired = hired,
                affordable = hired || profile.coins >= definition.hiringCost
            });
        }
        return entries;
    }

    public StaffManagementResult HireEmployee(string definitionId)
    {
        var definition = employeeCatalog.Find(item => item.id == definitionId);
        // The instance id given to the roster is the definition id prefixed with "staff-".
        var result = StaffRoster.TryHire(profile, definition, "staff-" + definitionId, MaximumStaff);
        if (result.succeeded)
        {
            persistence.Save();
            Changed?.Invoke();
        }
        return result;
    }

    public StaffManagementResult AssignEmployeeRole(string instanceId, StaffRole role)
    {
        var result = StaffRoster.AssignRole(profile, instanceId, role);
        if (result.succeeded)
        {
            persistence.Save();
            Changed?.Invoke();
        }
        return result;
    }

    public float GetStaffRoleStrength(StaffRole role)
    {
        float strength = 0f;
        if (profile.employees == null) return strength;
        foreach (var employee in profile.employees)
        {
            if (employee.assignedRole != role) continue;
            var definition = employeeCatalog.Find(item => item.id == employee.employeeDefinitionId);
            // Negative effectiveness counts as zero, and employees whose definition is not in the
            // catalog add nothing. Example: two chefs at 0.5 and 0.8 give 1.3.
            if (definition != null) strength += Mathf.Max(0f, definition.effectiveness);
        }
        return strength;
    }
}
