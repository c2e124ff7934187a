using Microsoft.DirectX;
using System.Windows.Forms;
using Dorrilin.orzEngine;
using Dorrilin.Util;

namespace Dorrilin.Graphical
{
}
