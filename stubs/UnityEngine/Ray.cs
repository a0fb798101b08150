// Stand-in for UnityEngine: Ray.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 _direction;
        public Vector3 origin;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
        public Vector3 GetPoint(float distance) => origin + _direction * distance;
        public override string ToString() => string.Format("Origin: {0}, Dir: {1}", origin, _direction);
    }
}
