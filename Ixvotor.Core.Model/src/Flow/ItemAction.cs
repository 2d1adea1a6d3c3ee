/*
 * Nine follow-up actions numbered 0 to 8. Values 3 to 5 are the SetBin_ forms of values 0 to 2,
 * and SetBin_Stop is 6.
 */
namespace Ixvotor.Core.Model.Flow
{
    /// <summary>
    /// Flow中Item遇到某种情况，接下来的动作
    /// </summary>
    public enum ItemAction
    {
        Return = 0,
        Next = 1,
        Next_Item = 2,
        SetBin_Return = 3,
        SetBin_Next = 4,
        SetBin_Next_Item = 5,
        SetBin_Stop = 6,
        Repeated_Count = 7,
        Repeated_Time = 8
    }
}
