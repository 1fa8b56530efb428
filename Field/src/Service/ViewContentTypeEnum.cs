/*
 * Gives each kind of view content a fixed integer code. The codes are grouped by hundreds: 1xx for
 * the PM lists, 201 for user management and 301 for lease contracts, 5xx for the Mobile lists, 6xx
 * for BP, 7xx for budget and 8xx for EN, then 900, 1000 and 1100. Every member has an explicit
 * value and no two members share one. Because of that, the order of declaration carries no
 * meaning, and moving a member changes no code.
 */
using System.Reflection;

namespace Field.Service
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public enum ViewContentTypeEnum
    {
        /// <summary>
        /// Standard is the lowest code. default(ViewContentTypeEnum) is 0, which names no member,
        /// so an unset value never equals Standard.
        /// </summary>
        Standard = 1,

        /// <summary>
        /// PM codes run from 101 to 164 but are declared out of numeric order (121 sits beside
        /// 164), so check the whole block for a collision before adding a code.
        /// </summary>
        PMAll = 121,
        PMAllForAllUsers = 164,

        PMCompleted = 113,
        PMRejected = 114,
        PMMyWorkOrders = 101,
        PMMyNewHelpDesk = 119,
        PMMyStarted = 120,
        PMMyTimeConsumption = 139,
        PMMySectionWorkOrders = 102,
        PMMySectionExternalWorkOrders = 138,
        PMMySecondarySectionHelpDeskEntries = 162,
        PMMySectionOverdue = 159,
        PMMySectionNew = 117,
        PMMySectionStarted = 118,
        PMMySectionHelpDesk = 153,
        PMMySecondarySectionTasks = 161,
        PMMySectionHelpDeskAll = 163,
        PMMyActivePlans = 103,
        PMActivePlans = 104,
        PMMyInactivePlans = 122,
        PMInactivePlans = 123,
        PMMyPlans = 124,
        PMMySectionPlans = 125,
        PMMyUnpaidInvoices = 126,
        PMMySectionUnpaidInvoices = 127,
        PMMySectionPaidInvoices = 128,
        PMMySectionRejectedInvoices = 129,

        /// <summary>
        /// Code 160 lies inside the PM range even though its name has no PM prefix, so it counts
        /// when picking a free 1xx code.
        /// </summary>
        InvoiceIncorrectData = 160,

        PMMyServiceAgreements = 130,
        PMTeamServiceAgreements = 131,

        PMActiveCompanies = 132,
        PMInactiveCompanies = 133,


        /// <summary>
        /// Each My member has a Company counterpart, but the gap between them varies: NewUnapproved
        /// goes from 134 to 147 (+13), while EmployeeCompletedAwaitingDispatcher goes from 154 to
        /// 156 (+2).
        /// </summary>
        PMExternalMyAll = 145,
        PMExternalMyNewUnapproved = 134,
        PMExternalMyApproved = 135,
        PMExternalMyCompletedUnapproved = 136,
        PMExternalMyEmployeeCompletedAwaitingDispatcher = 154,
        PMExternalMyEmployeeCompletionRejected = 155,
        PMExternalMyCompletionRejected = 137,
        PMExternalMyCompletedApproved = 143,
        PMExternalMyRejectedBySupplier = 144,
        PMExternalCompanyAll = 146,
        PMExternalCompanyNewUnapproved = 147,
        PMExternalCompanyApproved = 148,
        PMExternalCompanyCompletedUnapproved = 149,
        PMExternalCompanyEmployeeCompletedAwaitingDispatcher = 156,
        PMExternalCompanyEmployeeCompletionRejected = 157,
        PMExternalCompanyCompletionRejected = 150,
        PMExternalCompanyCompletedApproved = 151,
        PMExternalCompanyRejectedBySupplier = 152,

        UserManagementDeletedUsers = 201,

        LeaseContractprTenant = 301,

        /// <summary>
        /// Mobile codes span 503 to 544 and are also declared out of numeric order. Casting any
        /// other int still compiles and gives an unnamed value, which only Enum.IsDefined tells
        /// apart from a listed one.
        /// </summary>
        MobileMyWorkOrders = 534,
        MobileMySectionWorkOrders = 535,
        MobileMySectionOverdue = 536,
        MobileMySectionExternalWorkOrders = 537,
        MobileMySectionAll = 538,
        MobileMyNewHelpdeskEntries = 517,
        MobileSecondarySectionHelpDeskEntries = 544,

        MobileMyNewWorkOrders = 518,
        MobileMySectionNewHelpdeskEntries = 519,
        MobileMySectionNewWorkOrders = 520,
        MobileMySectionStarted = 503,
        MobileMySectionCompleted = 505,
        MobileSecondarySectionTasks = 543,
        MobileMyStarted = 506,
        MobileAssignedExternal = 508,
        MobileCompletedByExternal = 509,
        MobileAcceptedByInternal = 510,
        MobileMySectionRejected = 511,

        MobileMySectionExternalNewAwaitingOrder = 521,
        MobileMySectionExternalOrderedAwaitingExternal = 522,
        MobileMySectionExternalOrderedApprovedByExternal = 523,
        MobileMySectionExternalRejectedByExternal = 524,
        MobileMySectionExternalWaitingForApproval = 525,
        MobileMySectionExternalCompletionRejected = 526,


        /// <summary>
        /// A Mobile code can't be found from the PM code of the same name by a fixed offset:
        /// PMExternalMyNewUnapproved 134 becomes 512 (+378), but PMExternalMyCompletedApproved 143
        /// becomes 516 (+373).
        /// </summary>
        MobileExternalMyNewUnapproved = 512,
        MobileExternalMyApproved = 513,
        MobileExternalMyCompletedUnapproved = 514,
        MobileExternalMyEmployeeCompletedAwaitingDispatcher = 539,
        MobileExternalMyEmployeeCompletionRejected = 540,
        MobileExternalMyCompletionRejected = 515,
        MobileExternalMyCompletedApproved = 516,
        MobileExternalMyRejectedBySupplier = 527,

        MobileExternalCompanyNewUnapproved = 528,
        MobileExternalCompanyApproved = 529,
        MobileExternalCompanyCompletedUnapproved = 530,
        MobileExternalCompanyEmployeeCompletedAwaitingDispatcher = 541,
        MobileExternalCompanyEmployeeCompletionRejected = 542,
        MobileExternalCompanyCompletionRejected = 531,
        MobileExternalCompanyCompletedApproved = 532,
        MobileExternalCompanyRejectedBySupplier = 533,

        /// <summary>
        /// BP codes 601 to 604 are consecutive.
        /// </summary>
        BP_Bim_AssetsToBeCreated = 601,
        BP_Bim_AssetsToBeDeleted = 602,
        BP_Bim_BimInstancesToBeDeleted = 603,
        BP_BuildingPartsWarrantyExpiring = 604,

        /// <summary>
        /// Budget codes are declared as 700, 703, 701, 702, so sorting by value gives a different
        /// order from the declaration.
        /// </summary>
        BudgetAreaEntryAll =  700,
        BudgetAreaEntryNotInBudget = 703,
        BudgetAreaEntry = 701,
        FutureExpenseEstate = 702,

        /// <summary>
        /// EN codes 800 to 807 are consecutive and declared in numeric order.
        /// </summary>
        EN_HighestElectricityConsumption = 800,
        EN_HighestWaterConsumption = 801,
        EN_HighestHeatConsumption = 802,
        EN_WaterReadings = 803,
        EN_ElectricityReadings = 804,
        EN_HeatReadings = 805,
        EN_ActiveMeters = 806,
        EN_InactiveMeters = 807,

        DocumentsForSingleObjects = 900,

        StoreRoom = 1000,
        Dashboard = 1100
    }
}
