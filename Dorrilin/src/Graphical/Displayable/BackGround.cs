using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;
using Dorrilin.Graphical;
using Dorrilin.Util;

namespace Dorrilin.Graphical.Displayable
{
}
