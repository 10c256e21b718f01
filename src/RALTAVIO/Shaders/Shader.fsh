// Premultiplied output: the texel times the sprite's alpha.
precision mediump float;
uniform sampler2D tex0;
varying vec2 vUv;
varying float vAlpha;

void main()
{
    gl_FragColor = texture2D(tex0, vUv) * vAlpha;
}
