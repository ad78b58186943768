/*
 * Scales coordinates by a fixed factor per axis as geometry streams through a sink chain.
 * ScaleGeometrySink passes a Scaler's Scale method to the DelegateGeometrySink base as the
 * per-point transform, along with the output sink. Scaler either multiplies or divides each axis
 * by its factor, and a null Z or M stays null.
 */
using System;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Transformations
{
    public enum EScaleOperator { Multiply, Divide }
    public class ScaleGeometrySink : DelegateGeometrySink
    {
        public ScaleGeometrySink(EScaleOperator Op,double XFactor, double YFactor, double? ZFactor, double? MFactor,  IGeometrySink outputSink)
            : base( new Scaler(Op,XFactor, YFactor, ZFactor, MFactor).Scale,  outputSink)
        {
        }


        class Scaler
        {
            private readonly double xFactor;
            private readonly double yFactor;
            private readonly double zFactor;
            private readonly double mFactor;
            private readonly EScaleOperator op;


            public Scaler(EScaleOperator Op, double XFactor, double YFactor, double? ZFactor, double? MFactor)
            {
                xFactor = XFactor;
                yFactor = YFactor;
                // A missing Z or M factor becomes 1, so that axis is left unchanged under either
                // operator.
                zFactor = ZFactor ?? 1;
                mFactor = MFactor ?? 1;
                op = Op;
            }

            public void Scale(
                double X,
                double Y,
                double? Z,
                double? M,
                out double TrX, out double TrY, out double? TrZ, out double? TrM)
            {
                switch (op)
                {
                    case EScaleOperator.Multiply:
                        TrX = xFactor * X;
                        TrY = yFactor * Y;
                        TrZ = Z;
                        // Only a present Z is scaled: for example, Z=2 with zFactor=3 gives 6,
                        // while a null Z stays null.
                        if (TrZ.HasValue)
                            TrZ *= zFactor;
                        TrM = M;
                        if (TrM.HasValue)
                            TrM *= mFactor;
                        break;
                    case EScaleOperator.Divide:
                        // Divide applies the inverse of Multiply: with XFactor 4, an X of 10
                        // becomes 2.5.
                        TrX = X / xFactor;
                        TrY = Y / yFactor;
                        TrZ = Z;
                        if (TrZ.HasValue)
                            TrZ /= zFactor;
                        TrM = M;
                        if (TrM.HasValue)
                            TrM /= mFactor;
                        break;
                    default:
                        // Reached only if op holds an integer cast to EScaleOperator that is
                        // neither of its two named values.
                        throw new NotImplementedException();
                }

            }
        }
    }
}
