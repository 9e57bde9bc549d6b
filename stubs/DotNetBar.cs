// 替代品：DevComponents DotNetBar 控件库（第三方界面控件，没有可用的包）。
// FileTools.cs 引用了下面两个命名空间，但不调用其中任何成员，所以这里只声明这两个空的命名空间。
namespace DevComponents.DotNetBar
{
}

namespace DevComponents.DotNetBar.Controls
{
}
