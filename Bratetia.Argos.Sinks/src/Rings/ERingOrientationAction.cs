namespace Bratetia.Argos.Sinks.Rings
{
    /// <summary>
    /// DoNothing is 0, so a default-initialized value leaves rings as they are.
    /// </summary>
    public enum ERingOrientationAction { 
        ///<summary>No hace nada</summary>
        DoNothing=0,
        ///<summary>Invierte su orientación</summary>
        Reverse,
        ///<summary>Fuerza el sentido de la agujas del reloj</summary>
        SetClockWise,
        ///<summary>Fuerza el sentido contrario de las agujas del reloj</summary>
        SetCounterClockWise
    }
}
