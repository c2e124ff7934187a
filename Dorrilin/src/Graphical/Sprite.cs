using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Dorrilin.orzEngine;
using Dorrilin.Util;

namespace Dorrilin.Graphical
{
}
