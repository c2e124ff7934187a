using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;
using Dorrilin.Graphical;
using Dorrilin.orzEngine.Collision;
using Dorrilin.orzEngine.STG;
using Dorrilin.orzEngine.Graphical;
using Dorrilin.Util;
using G = Dorrilin.orzEngine.GlobalVariables;

namespace Dorrilin.Graphical.Displayable
{
}
