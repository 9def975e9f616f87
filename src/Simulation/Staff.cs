/*
 * Defines employee types and applies hiring, role changes and wage totals to the saved profile's
 * employee list. A hire copies the definition's id and role into a new EmployeeState and takes the
 * hiring cost from the profile's coins. AssignRole can later change the role without touching the
 * definition. Wages are totalled by looking each employee's definition id up in the supplied list,
 * and RoleLabel and RoleBenefit give the text for a role.
 */
using System;
using System.Collections.Generic;

namespace KitchenRivals.Simulation
{
    /// <summary>Values run 0..n-1: StaffManagementUI cycles through them.</summary>
    public enum StaffRole { Chef, Prep, Maitre, Cleaner }

    public sealed class EmployeeDefinition
    {
        public string id, displayName;
        public StaffRole role;
        public int hiringCost, dailyWage;
        public float effectiveness;

        /// <summary>Repeats the asset's Min and Range limits.</summary>
        public void Validate()
        {
            // Effectiveness must lie in 0.25..2 inclusive; an empty id or name, or a negative cost
            // or wage, also throws.
            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(displayName) || hiringCost < 0 || dailyWage < 0 ||
                effectiveness < 0.25f || effectiveness > 2f)
                throw new InvalidOperationException(id + ": invalid employee definition.");
        }
    }

    public sealed class StaffManagementResult
    {
        public bool succeeded;
        public string reason;
    }

    public static class StaffRoster
    {
        /// <summary>The daily wages of every hired employee whose definition is known.</summary>
        public static int CalculateDailyWages(RestaurantProfile profile, List<EmployeeDefinition> definitions)
        {
            int total = 0;
            if (profile.employees == null) return total;
            foreach (var employee in profile.employees)
            {
                // The first definition with a matching id is used; an employee whose id matches
                // none adds nothing to the total.
                var definition = definitions.Find(item => item.id == employee.employeeDefinitionId);
                if (definition != null) total += definition.dailyWage;
            }
            return total;
        }

        /// <summary>
        /// Refused for an unknown definition, one already hired, a full roster or too few coins;
        /// otherwise the hiring cost is paid and the employee joins in the definition's role.
        /// </summary>
        public static StaffManagementResult TryHire(RestaurantProfile profile, EmployeeDefinition definition, string instanceId, int maximumStaff)
        {
            var employees = profile.employees;
            // The tests run in this order and the first that applies gives the message. Matching
            // on definition id as well as instance id means each definition can be hired at most
            // once.
            string refusal =
                definition == null ? "Unknown employee." :
                employees != null && employees.Exists(e => e.instanceId == instanceId || e.employeeDefinitionId == definition.id) ? definition.displayName + " is already on your crew." :
                employees != null && employees.Count >= maximumStaff ? "Roster full." :
                profile.coins < definition.hiringCost ? "Not enough coins to hire " + definition.displayName + "." : null;
            if (refusal != null) return new StaffManagementResult { succeeded = false, reason = refusal };

            // Exactly enough coins is allowed: 100 coins and a cost of 100 hires and leaves 0.
            profile.coins -= definition.hiringCost;
            // The list is created only after every refusal test has passed, so a refused hire
            // leaves the profile unchanged.
            profile.employees ??= new List<EmployeeState>();
            profile.employees.Add(new EmployeeState { instanceId = instanceId, employeeDefinitionId = definition.id, assignedRole = definition.role });
            return new StaffManagementResult { succeeded = true, reason = definition.displayName + " hired as " + RoleLabel(definition.role) + "." };
        }

        public static StaffManagementResult AssignRole(RestaurantProfile profile, string instanceId, StaffRole role)
        {
            var employee = profile.employees?.Find(e => e.instanceId == instanceId);
            if (employee == null) return new StaffManagementResult { succeeded = false, reason = "No such employee." };
            // Any role can be set, whatever the definition's own role.
            employee.assignedRole = role;
            return new StaffManagementResult { succeeded = true, reason = "Now working as " + RoleLabel(role) + "." };
        }

        public static string RoleLabel(StaffRole role)
        {
            switch (role)
            {
                case StaffRole.Chef: return "Chef";
                case StaffRole.Prep: return "Prep cook";
                case StaffRole.Maitre: return "Maître d'";
                // The default covers Cleaner and any value outside the four named ones;
                // RoleBenefit does the same.
                default: return "Cleaner";
            }
        }

        /// <summary>What the role does, as the services apply it (scaled by effectiveness).</summary>
        public static string RoleBenefit(StaffRole role)
        {
            switch (role)
            {
                case StaffRole.Chef: return "Raises the quality of every dish served.";
                case StaffRole.Prep: return "Cuts ingredient costs.";
                case StaffRole.Maitre: return "Customers wait longer before leaving.";
                default: return "Improves the restaurant's atmosphere.";
            }
        }
    }
}
