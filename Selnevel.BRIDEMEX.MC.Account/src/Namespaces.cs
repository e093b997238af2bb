// Namespace that a file of the Manager imports (using) but whose types none of the built files use:
// Account.BRIDEMEXData (Node's DbAccessor.GroupMembers.cs).
namespace Selnevel.BRIDEMEX.MC.Account.BRIDEMEXData { }
