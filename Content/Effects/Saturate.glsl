// params: Saturation=0.5
void main()
{
   vec4 c = texture2D(ps_s0, vTexCoord0.xy);
   float l = dot(c.rgb, vec3(0.299, 0.587, 0.114));
   gl_FragColor = vec4(mix(vec3(l, l, l), c.rgb, 2.0 * Saturation), c.a) * vFrontColor;
}
