void main()
{
   float falloff = clamp(1.0 - distance(vTexCoord0.xy, vec2(0.5, 0.5)) * 2.0, 0.0, 1.0);
   gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor * falloff;
}
