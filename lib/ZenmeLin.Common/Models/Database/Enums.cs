namespace ZenmeLin.Common.Models.Database.Enums;

public enum RecordStatus
{
    Active = 0,
    Deleted = 1,
}
