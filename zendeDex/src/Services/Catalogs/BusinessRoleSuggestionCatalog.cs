/*
 * Picks suggested job titles and departments for a business from a fixed catalog keyed by
 * category, trying broader matches when the narrow ones fail. GetSuggestions first turns the
 * free-text category, or a code found in the category text or the separate code argument, into a
 * catalog category through ResolveCategory. It cleans the business type through
 * NormalizeBusinessType and ResolveBusinessType. It then tries the category table, the
 * business-type table, the category's parent type, a keyword scan of the raw inputs and finally
 * Default, returning the first hit. All tables are static, built once during type initialization,
 * and only read afterwards.
 */
namespace zendeDex.Services.Catalogs;

public static partial class BusinessRoleSuggestionCatalog
{
    /// <summary>
    /// Order matters here: ResolveBusinessType returns the first entry that starts with a partial
    /// input, so "Re" resolves to "Restaurant" rather than "Retail" because Restaurant is listed
    /// first.
    /// </summary>
    private static readonly string[] DefaultBusinessTypes =
    {
        "Nail",
        "Restaurant",
        "Retail",
        "Construction",
        "Medical",
        "Professional Services",
        "Beauty",
        "Automotive",
        "Hospitality",
        "Logistics",
        "Education"
    };

    /// <summary>
    /// Last-resort suggestions, returned when no lookup or keyword matches. The keyword scan also
    /// sets its out value to this on a miss.
    /// </summary>
    private static readonly RoleSuggestions Default = new(
        new[] { "Employee", "Manager", "Supervisor", "Administrative Assistant" },
        new[] { "Operations", "Administration", "Management" });

    /// <summary>
    /// Primary table, keyed case-insensitively by category name, so "nail salon" and "NAIL SALON"
    /// both hit "Nail Salon". Its keys are the same set of category names used in the code map and
    /// the category-to-type map below. ResolveCategory returns either one of these keys or null, so
    /// any resolved category finds its entry here.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, RoleSuggestions> ByCategory =
        new Dictionary<string, RoleSuggestions>(StringComparer.OrdinalIgnoreCase)
        {
            ["Nail Salon"] = new(new[] { "Nail Technician", "Manicurist", "Pedicurist", "Salon Manager", "Receptionist", "Owner" }, new[] { "Floor Staff", "Front Desk", "Management" }),
            ["Nail Supply"] = new(new[] { "Sales Associate", "Cashier", "Inventory Clerk", "Warehouse Associate", "Store Manager", "Owner" }, new[] { "Sales", "Warehouse", "Management" }),
            ["Quick Service"] = new(new[] { "Crew Member", "Cook", "Cashier", "Shift Lead", "Assistant Manager", "Owner" }, new[] { "Kitchen", "Front Counter", "Management" }),
            ["Full Service"] = new(new[] { "Server", "Host", "Cook", "Bartender", "Kitchen Manager", "General Manager", "Owner" }, new[] { "Front of House", "Kitchen", "Management" }),
            ["Cafe"] = new(new[] { "Barista", "Shift Supervisor", "Cashier", "Prep Cook", "Cafe Manager", "Owner" }, new[] { "Bar", "Kitchen", "Management" }),
            ["General Retail"] = new(new[] { "Sales Associate", "Cashier", "Stock Associate", "Department Lead", "Store Manager", "Owner" }, new[] { "Sales Floor", "Stockroom", "Management" }),
            ["Specialty Retail"] = new(new[] { "Sales Specialist", "Cashier", "Inventory Clerk", "Assistant Manager", "Store Manager", "Owner" }, new[] { "Sales", "Operations", "Management" }),
            ["Wholesale"] = new(new[] { "Order Picker", "Sales Representative", "Inventory Clerk", "Warehouse Lead", "Operations Manager", "Owner" }, new[] { "Warehouse", "Sales", "Management" }),
            ["General Contractor"] = new(new[] { "Laborer", "Carpenter", "Electrician", "Site Supervisor", "Project Manager", "Estimator" }, new[] { "Field Operations", "Project Management", "Administration" }),
            ["Specialty Trade"] = new(new[] { "Technician", "Installer", "Foreman", "Project Coordinator", "Operations Manager" }, new[] { "Field Operations", "Project Coordination", "Administration" }),
            ["Clinic"] = new(new[] { "Medical Assistant", "Front Desk Coordinator", "Billing Specialist", "Office Manager", "Nurse" }, new[] { "Clinical Services", "Front Desk", "Billing", "Management" }),
            ["Dental"] = new(new[] { "Dental Assistant", "Dental Hygienist", "Front Desk Coordinator", "Office Manager", "Billing Specialist" }, new[] { "Clinical Services", "Front Desk", "Billing", "Management" }),
            ["Home Health"] = new(new[] { "Home Health Aide", "Care Coordinator", "Scheduler", "Clinical Supervisor", "Office Manager" }, new[] { "Clinical Services", "Care Coordination", "Administration" }),
            ["Accounting"] = new(new[] { "Staff Accountant", "Bookkeeper", "Tax Preparer", "Office Administrator", "Firm Manager" }, new[] { "Client Services", "Tax", "Administration", "Management" }),
            ["Legal"] = new(new[] { "Legal Assistant", "Paralegal", "Office Administrator", "Client Intake Coordinator", "Office Manager" }, new[] { "Legal Support", "Client Services", "Administration" }),
            ["Consulting"] = new(new[] { "Consultant", "Analyst", "Project Coordinator", "Operations Manager", "Client Success Manager" }, new[] { "Consulting", "Operations", "Administration" }),
            ["Hair Salon"] = new(new[] { "Stylist", "Colorist", "Shampoo Assistant", "Receptionist", "Salon Manager", "Owner" }, new[] { "Services", "Front Desk", "Management" }),
            ["Spa"] = new(new[] { "Esthetician", "Massage Therapist", "Spa Attendant", "Receptionist", "Spa Manager", "Owner" }, new[] { "Services", "Front Desk", "Management" }),
            ["Barber Shop"] = new(new[] { "Barber", "Apprentice Barber", "Receptionist", "Shop Manager", "Owner" }, new[] { "Services", "Front Desk", "Management" }),
            ["Repair Shop"] = new(new[] { "Automotive Technician", "Service Advisor", "Parts Specialist", "Shop Foreman", "Shop Manager" }, new[] { "Service", "Parts", "Management" }),
            ["Auto Detail"] = new(new[] { "Detail Technician", "Customer Service Representative", "Team Lead", "Shop Manager", "Owner" }, new[] { "Service", "Customer Service", "Management" }),
            ["Parts Store"] = new(new[] { "Parts Specialist", "Cashier", "Inventory Clerk", "Store Manager", "Owner" }, new[] { "Sales", "Parts Counter", "Management" }),
            ["Hotel"] = new(new[] { "Front Desk Agent", "Housekeeper", "Maintenance Technician", "Guest Services Manager", "General Manager" }, new[] { "Front Desk", "Housekeeping", "Maintenance", "Management" }),
            ["Motel"] = new(new[] { "Front Desk Clerk", "Housekeeper", "Maintenance Technician", "Night Auditor", "Property Manager" }, new[] { "Front Desk", "Housekeeping", "Maintenance", "Management" }),
            ["Vacation Rental"] = new(new[] { "Guest Services Coordinator", "Housekeeper", "Maintenance Technician", "Property Manager", "Owner" }, new[] { "Guest Services", "Housekeeping", "Maintenance", "Management" }),
            ["Delivery"] = new(new[] { "Delivery Driver", "Dispatcher", "Route Coordinator", "Fleet Supervisor", "Operations Manager" }, new[] { "Delivery", "Dispatch", "Operations" }),
            ["Warehouse"] = new(new[] { "Warehouse Associate", "Material Handler", "Inventory Clerk", "Shift Supervisor", "Warehouse Manager" }, new[] { "Warehouse", "Inventory", "Operations" }),
            ["Freight"] = new(new[] { "Freight Handler", "Dispatcher", "Driver", "Logistics Coordinator", "Operations Manager" }, new[] { "Freight", "Dispatch", "Operations" }),
            ["Tutoring Center"] = new(new[] { "Tutor", "Teaching Assistant", "Program Coordinator", "Front Desk Administrator", "Center Director" }, new[] { "Instruction", "Student Services", "Administration" }),
            ["Private School"] = new(new[] { "Teacher", "Teaching Assistant", "Office Administrator", "Registrar", "Principal" }, new[] { "Instruction", "Student Services", "Administration" }),
            ["Training Center"] = new(new[] { "Instructor", "Training Coordinator", "Enrollment Specialist", "Office Administrator", "Program Director" }, new[] { "Instruction", "Student Services", "Administration" })
        };

    /// <summary>
    /// Each business type reuses one category's instance instead of a copy, so "Nail" and "Nail
    /// Salon" return the same object. Static fields initialize in textual order, so this field must
    /// stay below ByCategory: moved above it, ByCategory would still be null here and type
    /// initialization would fail.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, RoleSuggestions> ByBusinessType =
        new Dictionary<string, RoleSuggestions>(StringComparer.OrdinalIgnoreCase)
        {
            ["Nail"] = ByCategory["Nail Salon"],
            ["Restaurant"] = ByCategory["Quick Service"],
            ["Retail"] = ByCategory["General Retail"],
            ["Construction"] = ByCategory["General Contractor"],
            ["Medical"] = ByCategory["Clinic"],
            ["Professional Services"] = ByCategory["Accounting"],
            ["Beauty"] = ByCategory["Hair Salon"],
            ["Automotive"] = ByCategory["Repair Shop"],
            ["Hospitality"] = ByCategory["Hotel"],
            ["Logistics"] = ByCategory["Warehouse"],
            ["Education"] = ByCategory["Tutoring Center"]
        };

    /// <summary>
    /// Built by helpers that only use their own locals, so these two fields do not depend on the
    /// order of the other static fields.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> CategoryToBusinessType = BuildCategoryToBusinessTypeMap();
    /// <summary>
    /// Maps a code string to one category name. Only codes listed in BuildNaicsCodeToCategoryMap
    /// are known; any other code finds nothing here.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> NaicsCodeToCategory = BuildNaicsCodeToCategoryMap();

    /// <summary>
    /// Callers get the shared catalog instances, so every caller with the same match receives the
    /// same object and the same underlying arrays.
    /// </summary>
    public sealed record RoleSuggestions(IReadOnlyList<string> JobTitles, IReadOnlyList<string> Departments);

    /// <summary>
    /// Every argument may be null or blank. The first non-empty lookup wins, so a recognized
    /// category always beats the business type. Example: type "Retail" with category "Cafe" returns
    /// the Cafe suggestions, not General Retail.
    /// </summary>
    public static RoleSuggestions GetSuggestions(string businessType, string businessCategory, string naicsCode = null)
    {
        var normalizedBusinessType = NormalizeBusinessType(businessType);
        // Null when neither the category text nor the code argument leads to a known category.
        var normalizedCategory = ResolveCategory(businessCategory, naicsCode);

        // The category-level entry comes first because it is the most specific, for example Dental
        // rather than the broader Medical type.
        if (!string.IsNullOrWhiteSpace(normalizedCategory) &&
            ByCategory.TryGetValue(normalizedCategory, out var byCategory))
        {
            return byCategory;
        }

        // Reached when no category resolved. A type such as "Auto" has already been widened to
        // "Automotive" and finds the Repair Shop suggestions. Legal-entity labels were blanked and
        // skip this step.
        if (!string.IsNullOrWhiteSpace(normalizedBusinessType) &&
            ByBusinessType.TryGetValue(normalizedBusinessType, out var byBusinessType))
        {
            return byBusinessType;
        }

        // Maps a resolved category to its parent business type and uses that type's representative
        // suggestions, for example Spa to Beauty to Hair Salon.
        if (!string.IsNullOrWhiteSpace(normalizedCategory) &&
            CategoryToBusinessType.TryGetValue(normalizedCategory, out var impliedBusinessType) &&
            ByBusinessType.TryGetValue(impliedBusinessType, out var fromCategory))
        {
            return fromCategory;
        }

        // Uses the raw, unnormalized inputs joined with spaces. Null parts interpolate as empty
        // text, and Trim removes the resulting outer spaces. A legal-entity business type blanked
        // earlier still takes part in this scan.
        if (TryMatchKeywordHeuristic($"{businessType} {businessCategory} {naicsCode}".Trim(), out var heuristicMatch))
        {
            return heuristicMatch;
        }

        return Default;
    }

    /// <summary>
    /// Returns empty for null, blank or legal-entity inputs, so GetSuggestions treats them as no
    /// business type at all.
    /// </summary>
    private static string NormalizeBusinessType(string businessType)
    {
        var normalized = businessType?.Trim() ?? string.Empty;
        // Some stored business-type values are legal-structure labels rather than industries.
        // Mapping them to empty keeps them from reaching the type lookup.
        if (string.IsNullOrWhiteSpace(normalized) || IsLegacyLegalEntityLabel(normalized))
        {
            return string.Empty;
        }

        return ResolveBusinessType(normalized);
    }

    /// <summary>
    /// Tries four sources in order and returns only a ByCategory key or null: an exact key, a
    /// substring match in either direction, a code found inside the category text, then the
    /// separate code argument. The code argument is consulted only when the category text yields
    /// nothing.
    /// </summary>
    private static string ResolveCategory(string businessCategory, string naicsCode)
    {
        var category = businessCategory?.Trim() ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(category))
        {
            // The dictionary comparer is case-insensitive, so this returns the text as the caller
            // wrote it. The later ByCategory lookup ignores case too, so that still works.
            if (ByCategory.ContainsKey(category))
                return category;

            // Matches either way: "Downtown Nail Salon" contains the key "Nail Salon", and
            // "Barber" is contained in the key "Barber Shop". The first key found in the
            // dictionary's enumeration wins. A short input can sit inside several keys, so only
            // one of them is chosen.
            var containsMatch = ByCategory.Keys.FirstOrDefault(k =>
                category.Contains(k, StringComparison.OrdinalIgnoreCase) ||
                k.Contains(category, StringComparison.OrdinalIgnoreCase));
            if (containsMatch != null)
                return containsMatch;

            // Lets a category field that holds a code, or text with a code in it, still resolve
            // through the code map.
            var numericCodeInside = ExtractNaicsCode(category);
            if (!string.IsNullOrWhiteSpace(numericCodeInside) &&
                NaicsCodeToCategory.TryGetValue(numericCodeInside, out var codeMatchedCategory))
            {
                return codeMatchedCategory;
            }
        }

        // A null code argument passes straight to ExtractNaicsCode. The blank check that follows
        // guards the lookup against an empty result.
        var normalizedNaics = ExtractNaicsCode(naicsCode);
        if (!string.IsNullOrWhiteSpace(normalizedNaics) &&
            NaicsCodeToCategory.TryGetValue(normalizedNaics, out var mappedCategory))
        {
            return mappedCategory;
        }

        // Null rather than empty, though callers test with IsNullOrWhiteSpace, so both behave the
        // same.
        return null;
    }

    /// <summary>
    /// Ordered substring checks on the combined text, case-insensitive, where the first group that
    /// matches decides. Each hit returns a representative ByCategory entry, not necessarily the
    /// closest category. Example: "Auto Detail Pros" matches "auto" and returns Repair Shop
    /// suggestions.
    /// </summary>
    private static bool TryMatchKeywordHeuristic(string combined, out RoleSuggestions suggestions)
    {
        // Assigned before the blank check so the out parameter is set on every path, including a
        // false return.
        suggestions = Default;
        if (string.IsNullOrWhiteSpace(combined))
            return false;

        // Checked first, so any text mentioning "nail" goes to Nail Salon even if it also says
        // "spa" or "supply".
        if (combined.Contains("nail", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["Nail Salon"];
            return true;
        }

        // Every food keyword, including "cafe" and "barista", returns the Quick Service entry
        // rather than the Cafe or Full Service ones.
        if (combined.Contains("restaurant", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("food service", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("cafe", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("barista", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["Quick Service"];
            return true;
        }

        // Wholesale text also lands on General Retail here, unlike the category table, which has
        // its own Wholesale entry.
        if (combined.Contains("retail", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("store", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("wholesale", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["General Retail"];
            return true;
        }

        if (combined.Contains("construction", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("contractor", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["General Contractor"];
            return true;
        }

        // Must stay ahead of the clinic check below, because "Dental Health Group" would otherwise
        // match "health" and get Clinic suggestions.
        if (combined.Contains("dental", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["Dental"];
            return true;
        }

        // Broad medical fallback: any remaining text containing "health", such as home-health
        // wording, gets the Clinic entry.
        if (combined.Contains("clinic", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("medical", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("health", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["Clinic"];
            return true;
        }

        // Salon, spa and barber wording all share the Hair Salon entry. Nail salons were already
        // caught by the earlier "nail" check.
        if (combined.Contains("salon", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("beauty", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("barber", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("spa", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["Hair Salon"];
            return true;
        }

        // "automotive" contains "auto", so the second test alone already covers both words.
        if (combined.Contains("automotive", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("auto", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["Repair Shop"];
            return true;
        }

        // Hotel, motel and hospitality wording all return the Hotel entry.
        if (combined.Contains("hotel", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("motel", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("hospitality", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["Hotel"];
            return true;
        }

        // Delivery and freight wording returns the Warehouse entry, matching what the Logistics
        // business type maps to.
        if (combined.Contains("warehouse", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("logistics", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("freight", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("delivery", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["Warehouse"];
            return true;
        }

        // School, tutoring and training wording all return the Tutoring Center entry, the same one
        // the Education business type uses.
        if (combined.Contains("school", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("tutor", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("education", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("training", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["Tutoring Center"];
            return true;
        }

        // Last keyword group, so text that also contains an earlier keyword goes there first. For
        // example, "Legal Training Institute" matches "training" and returns the Tutoring Center
        // entry.
        if (combined.Contains("accounting", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("legal", StringComparison.OrdinalIgnoreCase) ||
            combined.Contains("consulting", StringComparison.OrdinalIgnoreCase))
        {
            suggestions = ByCategory["Accounting"];
            return true;
        }

        // Default is already in the out parameter from the first assignment.
        return false;
    }

    /// <summary>
    /// Exact match first, then prefix match, otherwise the input unchanged. Example: "prof" becomes
    /// "Professional Services". "Plumbing" comes back unchanged and then fails the ByBusinessType
    /// lookup.
    /// </summary>
    private static string ResolveBusinessType(string businessType)
    {
        // The prefix test runs only after the exact test fails, so an exact name is never replaced
        // by a longer entry that starts with it.
        return DefaultBusinessTypes.FirstOrDefault(x => string.Equals(x, businessType, StringComparison.OrdinalIgnoreCase)) ??
               DefaultBusinessTypes.FirstOrDefault(x => x.StartsWith(businessType, StringComparison.OrdinalIgnoreCase)) ??
               businessType;
    }

    /// <summary>
    /// Inverts a type-to-categories list into a category-to-type lookup used by GetSuggestions'
    /// third fallback step.
    /// </summary>
    private static Dictionary<string, string> BuildCategoryToBusinessTypeMap()
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var businessTypeToCategories = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Nail"] = new[] { "Nail Salon", "Nail Supply" },
            ["Restaurant"] = new[] { "Quick Service", "Full Service", "Cafe" },
            ["Retail"] = new[] { "General Retail", "Specialty Retail", "Wholesale" },
            ["Construction"] = new[] { "General Contractor", "Specialty Trade" },
            ["Medical"] = new[] { "Clinic", "Dental", "Home Health" },
            ["Professional Services"] = new[] { "Accounting", "Legal", "Consulting" },
            ["Beauty"] = new[] { "Hair Salon", "Spa", "Barber Shop" },
            ["Automotive"] = new[] { "Repair Shop", "Auto Detail", "Parts Store" },
            ["Hospitality"] = new[] { "Hotel", "Motel", "Vacation Rental" },
            ["Logistics"] = new[] { "Delivery", "Warehouse", "Freight" },
            ["Education"] = new[] { "Tutoring Center", "Private School", "Training Center" }
        };

        foreach (var pair in businessTypeToCategories)
        {
            foreach (var category in pair.Value)
            {
                // The first type to list a category keeps it if a category ever appears under two
                // types. As listed, each category appears once.
                if (!map.ContainsKey(category))
                    map[category] = pair.Key;
            }
        }

        return map;
    }

    /// <summary>
    /// Exact, case-insensitive comparison against both spaced display labels and compact
    /// identifier-style forms. A label with extra words, such as "LLC Services", does not match.
    /// </summary>
    private static bool IsLegacyLegalEntityLabel(string value)
    {
        return string.Equals(value, "Sole Proprietorship", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Single-Member LLC", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "LLC (Multi-Member)", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Partnership", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Limited Liability Partnership (LLP)", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Limited Partnership (LP)", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Corporation (C-Corp)", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "S Corporation (S-Corp)", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Professional LLC (PLLC)", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Nonprofit Organization", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "SoleProprietorship", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "SingleMemberLlc", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "MultiMemberLlc", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Llp", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Lp", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "CCorp", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "SCorp", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Pllc", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "Nonprofit", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds the code-to-category lookup from a per-category list of codes, which lets one
    /// category hold several codes.
    /// </summary>
    private static Dictionary<string, string> BuildNaicsCodeToCategoryMap()
    {
        var byCategory = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Nail Salon"] = new[] { "812113" },
            ["Nail Supply"] = new[] { "446120" },
            ["Quick Service"] = new[] { "722513" },
            ["Full Service"] = new[] { "722511" },
            ["Cafe"] = new[] { "722515" },
            ["General Retail"] = new[] { "452210" },
            ["Specialty Retail"] = new[] { "453998" },
            ["Wholesale"] = new[] { "423990" },
            ["General Contractor"] = new[] { "236220" },
            ["Specialty Trade"] = new[] { "238990" },
            ["Clinic"] = new[] { "621498" },
            ["Dental"] = new[] { "621210" },
            ["Home Health"] = new[] { "621610" },
            ["Accounting"] = new[] { "541219" },
            ["Legal"] = new[] { "541110" },
            ["Consulting"] = new[] { "541611" },
            ["Hair Salon"] = new[] { "812112" },
            ["Spa"] = new[] { "812199" },
            ["Barber Shop"] = new[] { "812111" },
            ["Repair Shop"] = new[] { "811111" },
            ["Auto Detail"] = new[] { "811192" },
            ["Parts Store"] = new[] { "441330" },
            ["Hotel"] = new[] { "721110" },
            ["Motel"] = new[] { "721110" },
            ["Vacation Rental"] = new[] { "721199" },
            ["Delivery"] = new[] { "492210" },
            ["Warehouse"] = new[] { "493110" },
            ["Freight"] = new[] { "484121" },
            ["Tutoring Center"] = new[] { "611691" },
            ["Private School"] = new[] { "611110" },
            ["Training Center"] = new[] { "611430" }
        };

        // Case-insensitive comparer, which only affects codes that contain letters.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in byCategory)
        {
            foreach (var code in pair.Value)
            {
                // Plain assignment, unlike the category-type map's guard. When two categories list
                // the same code, as Hotel and Motel do, the category enumerated later overwrites
                // the earlier one, so that code maps to only one of them.
                map[code] = pair.Key;
            }
        }

        return map;
    }
}
