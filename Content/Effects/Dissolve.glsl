// params: Fraction=0
void main()
{
   float noise = fract(sin(dot(floor(vTexCoord0.xy * 64.0), vec2(12.9898, 78.233))) * 43758.5453);
   if (noise < Fraction)
      discard;
   gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
}
