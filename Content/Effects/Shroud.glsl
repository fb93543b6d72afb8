// params: Radius=1
void main()
{
   float d = distance(vTexCoord0.xy, vec2(0.5, 0.5)) * 1.4142;
   vec4 c = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
   gl_FragColor = vec4(c.rgb, c.a * smoothstep(Radius, Radius + 0.25, d));
}
