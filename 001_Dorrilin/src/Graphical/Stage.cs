using Microsoft.DirectX;
using System.Windows.Forms;
using Dorrilin.orzEngine;
using Dorrilin.Util;
using G = Dorrilin.orzEngine.GlobalVariables;

namespace Dorrilin.Graphical
{
}
