namespace quameVik.CoreFoundation
{
    public partial class WebUrl
    {
        // The resource file's region, name pattern, key, root element, push markers and log
        // titles are the product's hidden strings, which are not decoded: each is null, as a
        // missing lookup. So the static constructor fails at its first step, logs it, and every
        // address getter finds no entry, as for a missing resource file.
        static readonly string 地区 = null;
        static readonly string 资源前缀 = null;
        static readonly string 非中文地区 = null;
        static readonly string 默认地区 = null;
        static readonly string 资源密钥 = null;
        static readonly string 根节点 = null;
        static readonly string 推送前缀 = null;
        static readonly string 推送目录之前 = null;
        static readonly string 资源格式 = null;
        static readonly string 资源错误 = null;
    }
}
