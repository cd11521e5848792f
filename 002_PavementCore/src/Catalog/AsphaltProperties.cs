/*
 * Holds one asphalt concrete catalog entry as public mutable fields. Gamma starts at 25, K2 may be
 * absent, and Notes starts empty.
 */
using System.Collections.Generic;
using Pavement.Core.Mechanics;

namespace Pavement.Core.Catalog;

/// <summary>
/// Свойства асфальтобетона по каталогу.
/// </summary>
public sealed class AsphaltProperties
{
    public double E;
    public double EShear;
    public double EBend;
    public double EStatic;
    public double R0;
    public double M;
    public double Alpha;
    public double? K2;
    public double ShearTemperature;
    public bool AsBase;
    public double Gamma = 25;
    public List<string> Notes = [];
}
