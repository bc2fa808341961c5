namespace DecrptForm
{
    /// <summary>
    /// 窗体自适应（BaseForm2 只创建它，不调用任何成员）
    /// </summary>
    public class AutoSizeFormClass
    {
    }
}
