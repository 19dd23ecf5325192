using System;

namespace Infrastructure.Calculations
{
    /// <summary>
    /// Vibration vector as a complex number. A mutable value type: the balance code adds into the
    /// fields and negates them in place. Angles are in whole degrees.
    /// </summary>
    public struct Complex
    {
        public double real;
        public double imaginary;

        public Complex(double real, double imaginary)
        {
            this.real = real;
            this.imaginary = imaginary;
        }

        /// <summary>
        /// Magnitude of the vector.
        /// </summary>
        public double Abs()
        {
            return Math.Sqrt(real * real + imaginary * imaginary);
        }

        /// <summary>
        /// Direction in degrees, rounded and kept within 0..359: (0, -1) gives 270.
        /// </summary>
        public int Angle()
        {
            int angle = (int)Math.Round(Math.Atan2(imaginary, real) * 180.0 / Math.PI);
            return (angle + 360) % 360;
        }

        /// <summary>
        /// A new vector of the given magnitude and direction in degrees; this value is not changed.
        /// </summary>
        public Complex ToComplex(double magnitude, int degrees)
        {
            double radians = degrees * Math.PI / 180.0;
            return new Complex(magnitude * Math.Cos(radians), magnitude * Math.Sin(radians));
        }

        public static Complex operator +(Complex c1, Complex c2)
        {
            return new Complex(c1.real + c2.real, c1.imaginary + c2.imaginary);
        }

        public static Complex operator -(Complex c1, Complex c2)
        {
            return new Complex(c1.real - c2.real, c1.imaginary - c2.imaginary);
        }

        public static Complex operator *(Complex c1, Complex c2)
        {
            return new Complex(c1.real * c2.real - c1.imaginary * c2.imaginary,
                               c1.real * c2.imaginary + c1.imaginary * c2.real);
        }

        /// <summary>
        /// A zero divisor gives infinite or NaN parts, as double division does.
        /// </summary>
        public static Complex operator /(Complex c1, Complex c2)
        {
            double d = c2.real * c2.real + c2.imaginary * c2.imaginary;
            return new Complex((c1.real * c2.real + c1.imaginary * c2.imaginary) / d,
                               (c1.imaginary * c2.real - c1.real * c2.imaginary) / d);
        }

        /// <summary>
        /// Exact comparison of both parts.
        /// </summary>
        public static bool operator ==(Complex c1, Complex c2)
        {
            return c1.real == c2.real && c1.imaginary == c2.imaginary;
        }

        public static bool operator !=(Complex c1, Complex c2)
        {
            return !(c1 == c2);
        }

        public override bool Equals(object obj)
        {
            return obj is Complex && this == (Complex)obj;
        }

        public override int GetHashCode()
        {
            return real.GetHashCode() ^ imaginary.GetHashCode();
        }
    }
}
