// Stand-in for the Unity engine's math types: Vector2, Vector3, Quaternion, Mathf, Color,
// AnimationCurve and Random, with only the members the scripts and the example call.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine {

    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);
        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 right => new Vector2(1, 0);

        public float magnitude => Mathf.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float SqrMagnitude(Vector2 v) => v.x * v.x + v.y * v.y;

        public static float Angle(Vector2 from, Vector2 to) {
            var denominator = from.magnitude * to.magnitude;
            if (denominator < 1e-15f) {
                return 0f;
            }
            var cos = Math.Clamp((from.x * to.x + from.y * to.y) / denominator, -1f, 1f);
            return MathF.Acos(cos) * Mathf.Rad2Deg;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
        public static Vector2 operator *(float f, Vector2 v) => v * f;
        public static Vector2 operator /(Vector2 v, float f) => new Vector2(v.x / f, v.y / f);
        public static bool operator ==(Vector2 a, Vector2 b) => SqrMagnitude(a - b) < 1e-10f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override bool Equals(object other) => other is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float magnitude => Mathf.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 v) => new Vector3(-v.x, -v.y, -v.z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public static Vector3 operator *(float f, Vector3 v) => v * f;
        public static Vector3 operator /(Vector3 v, float f) => new Vector3(v.x / f, v.y / f, v.z / f);
    }

    public struct Quaternion {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis) {
            var half = angle * Mathf.Deg2Rad / 2;
            var v = axis.normalized * MathF.Sin(half);
            return new Quaternion(v.x, v.y, v.z, MathF.Cos(half));
        }

        public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
            from = from.normalized;
            to = to.normalized;
            var dot = Vector3.Dot(from, to);
            if (dot < -0.999999f) {
                var axis = Vector3.Cross(Vector3.right, from);
                if (axis.magnitude < 1e-5f) {
                    axis = Vector3.Cross(Vector3.up, from);
                }
                return AngleAxis(180f, axis);
            }
            var c = Vector3.Cross(from, to);
            return Normalize(new Quaternion(c.x, c.y, c.z, 1 + dot));
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
            var f = forward.normalized;
            var r = Vector3.Cross(upwards, f).normalized;
            var u = Vector3.Cross(f, r);
            // The rotation whose matrix has the columns r, u and f.
            var trace = r.x + u.y + f.z;
            if (trace > 0) {
                var s = MathF.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z) {
                var s = MathF.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z) {
                var s = MathF.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            var t = MathF.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, t / 4, (r.y - u.x) / t);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        static Quaternion Normalize(Quaternion q) {
            var n = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v) {
            var u = new Vector3(q.x, q.y, q.z);
            var t = 2 * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
    }

    public static class Mathf {
        public const float Rad2Deg = 180f / MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;

        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Min(params int[] values) => values.Min();
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
    }

    public struct Keyframe {
        public float time, value;

        public Keyframe(float time, float value) {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>Linear between its keys, clamped to the first and last.</summary>
    public class AnimationCurve {
        readonly Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys) {
            _keys = keys.OrderBy(k => k.time).ToArray();
        }

        public float Evaluate(float time) {
            if (_keys.Length == 0) {
                return 0f;
            }
            if (time <= _keys[0].time) {
                return _keys[0].value;
            }
            for (var i = 1; i < _keys.Length; ++i) {
                if (time <= _keys[i].time) {
                    var previous = _keys[i - 1];
                    return previous.value + (_keys[i].value - previous.value) * (time - previous.time) / (_keys[i].time - previous.time);
                }
            }
            return _keys[_keys.Length - 1].value;
        }
    }

    public static class Random {
        static readonly System.Random s_random = new System.Random();

        /// <summary>An int from min (included) to max (excluded).</summary>
        public static int Range(int min, int max) => s_random.Next(min, max);
    }
}
