// Namespaces the app imports but takes nothing from; each holds only a marker so the using compiles.
namespace ZenmeLin.Web3Lib.Constants { internal static class NamespaceMarker { } }
namespace ZenmeLin.Web3Lib.Contracts.ContractDefinition { internal static class NamespaceMarker { } }
namespace ZenmeLin.Web3Lib.Contracts.SELTETECRoles { internal static class NamespaceMarker { } }
