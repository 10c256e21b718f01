// Every sprite: position.xyz in logical space, the sprite's alpha in position.w.
attribute vec4 position;
attribute vec2 uv;
uniform mat4 proj;
varying vec2 vUv;
varying float vAlpha;

void main()
{
    vUv = uv;
    vAlpha = position.w;
    gl_Position = proj * vec4(position.xyz, 1.0);
}
